using UnityEngine;

// A button of the upgrade panel; the picked upgrade type shows its selection frame.
public class UpgradeButton : MonoBehaviour
{
	public GameObject selection;

	public void SetOn (bool on)
	{
		selection.SetActive (on);
	}
}
