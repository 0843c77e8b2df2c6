// MenuScript.InitColors prices the colours by this order: 500, 15000, then 5000.
public enum ColorType
{
	NORMAL,
	PEARL,
	METALLIC
}
