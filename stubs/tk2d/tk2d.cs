// Stand-in for the 2D Toolkit (tk2d) components that the scripts use: each keeps what the scripts
// set (text, colour, sprite name, clip rectangle, content length, toggle state) and draws nothing.
using UnityEngine;

public class tk2dTextMesh : MonoBehaviour
{
	public string text = "";
	public Color color = Color.white;
}

public class tk2dSprite : MonoBehaviour
{
	public string spriteName = "";
	public Color color = Color.white;

	public void SetSprite (string name)
	{
		spriteName = name;
	}
}

public class tk2dClippedSprite : MonoBehaviour
{
	public Rect ClipRect = new Rect (0, 0, 1, 1);
	public Color color = Color.white;
}

public class tk2dUIScrollableArea : MonoBehaviour
{
	public float ContentLength;
}

public class tk2dUIToggleButton : MonoBehaviour
{
	public bool IsOn;
}
