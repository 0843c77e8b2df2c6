/*
 * A colour cell: UpdateColors paints its three sprites, Locked sets owned to the opposite and
 * shows the lock, and Select shows the selection frame.
 */
using UnityEngine;

// One colour of the colour table.
public class ColorItem : MonoBehaviour
{
	public Color diffuse;
	public Color gloss1;
	public Color gloss2;
	public string colorName;
	public bool owned;
	public int price;

	public tk2dSprite spriteDiffuse;
	public tk2dSprite spriteGloss;
	public tk2dSprite spriteGloss2;
	// The lock holds the price text.
	public GameObject objLock;
	public tk2dTextMesh txtPrice;
	public GameObject selection;

	public void UpdateColors ()
	{
		spriteDiffuse.color = diffuse;
		spriteGloss.color = gloss1;
		spriteGloss2.color = gloss2;
	}

	public void Locked (bool locked)
	{
		owned = !locked;
		objLock.SetActive (locked);
	}

	public void SetPrice (int price)
	{
		// For example, 500 shows as 500$.
		this.price = price;
		txtPrice.text = price + "$";
	}

	public void Select (bool selected)
	{
		selection.SetActive (selected);
	}
}
