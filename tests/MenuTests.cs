/*
 * Checks the menu and the saved game through GameTest, where each test starts the game on a save
 * file of its own. A test sets values on CommonScript, saves them, and calls Restart to load them
 * again from the same file. It then reads the menu's objects and PlayerPrefs.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
	[Fact]
	public void StartShowsTheSavedCarInItsColourAndTheColourGrid ()
	{
		common.carItem [1].owned = true;
		common.carItem [1].color = "Red";
		common.SaveGame ();
		// Saves the Gold colour as unlocked, which is why Gold, item 7 of the grid below, reads
		// owned.
		common.SaveBool ("Gold", true);
		PlayerPrefs.SetInt ("carSelected", 1);
		Restart ();

		Assert.Equal (RaceLength.MILE_1_4, common.raceLength);
		Assert.Equal (Difficulty.EASY, common.raceDifficulty);
		Assert.Equal ("Coupe", menu.carScript.name);
		Assert.Equal (0.85f, menu.carScript.baseColor.r);
		// The shown car stands 8 units below the menu's carSpawn child.
		Assert.Equal (menu.transform.FindChild ("carSpawn").position.y - 8f, menu.carScript.transform.position.y);
		Assert.True (menu.menuButtonsUI.gameObject.activeSelf && menu.btnSettings.gameObject.activeSelf && menu.moneyTable.gameObject.activeSelf);
		Assert.False (menu.btnBack.gameObject.activeSelf || menu.tableColor.gameObject.activeSelf || menu.careerWin.activeSelf);
		Assert.Equal ("2000$", menu.txtCash.text);

		// Sections in ColorType order, by hue then brightness, priced by section; saved unlocks owned.
		ColorItem[] items = menu.colorsScrol.transform.FindChild ("Content").Cast<Transform> ().Select (t => t.GetComponent<ColorItem> ()).ToArray ();
		Assert.Equal (new[] { "White", "Red", "Black", "Blue", "PearlWhite", "PearlBlue", "PearlPink", "Gold", "Green", "Silver" }, items.Select (c => c.colorName));
		Assert.Equal (new[] { 0, 500, 500, 500, 15000, 15000, 15000, 0, 5000, 5000 }, items.Select (c => c.price));
		Assert.Equal (new[] { true, false, false, false, false, false, false, true, false, false }, items.Select (c => c.owned));
		Assert.True (items [1].selection.activeSelf);
		Assert.Equal (new Vector3 (60, -62, 0), items [1].transform.localPosition);
		Assert.Equal (new Vector3 (0, -142, 0), items [4].transform.localPosition);
		// Item 4 sits 80 below item 1, one row step. The expected length is 62 + 3 * 80 - 20 =
		// 282.
		Assert.Equal (62 + 3 * 80 - 20, menu.colorsScrol.ContentLength);
	}

	[Fact]
	public void FirstStartWritesEveryCarWithNoRecords ()
	{
		Assert.Equal (2000, common.cash);
		Assert.True (common.music && common.sounds);
		Assert.Equal (new[] { true, false, false }, common.carItem.Select (c => c.owned));
		Assert.All (common.carItem, c => Assert.Equal ("White", c.color));
		for (int car = 0; car < 3; car++)
			for (int record = 1; record <= 3; record++)
				Assert.Equal (-1f, PlayerPrefs.GetFloat ("carItem[" + car + "].record" + record));
	}

	[Fact]
	public void SavedProgressIsThereAfterARestart ()
	{
		common.cash = 12345;
		common.careerProgress = 7;
		common.carItem [2].owned = true;
		common.carItem [2].record2 = 21.5f;
		common.carItem [2].nitroUpgrade = 3;
		common.carItem [2].nitroUpgradeEquipped = 2;
		common.carItem [2].color = "Gold";
		common.SaveGame ();
		// This is called after SaveGame, so sounds reading false after the restart shows that
		// switching saves on its own.
		common.SwitchSounds ();
		Restart ();

		Assert.Equal (12345, common.cash);
		Assert.Equal (7, common.careerProgress);
		Assert.False (common.sounds);
		CarItem car = common.carItem [2];
		Assert.True (car.owned);
		Assert.Equal (21.5f, car.record2);
		Assert.Equal (-1f, car.record1);
		Assert.Equal (3, car.nitroUpgrade);
		Assert.Equal (2, car.nitroUpgradeEquipped);
		Assert.Equal ("Gold", car.color);
	}
}
