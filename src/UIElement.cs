using UnityEngine;

// A panel of the menu. The animated form (true) ends in the same state as the plain one.
public class UIElement : MonoBehaviour
{
	public void Show (bool animate)
	{
		gameObject.SetActive (true);
	}

	public void Hide (bool animate)
	{
		gameObject.SetActive (false);
	}
}
