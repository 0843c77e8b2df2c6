/*
 * Drives the menu through the named clicks and keys passed to Run, then checks the menu's widgets
 * and the shared common state after each step. Each test starts from GameTest's fresh state, and
 * the cash traces below show it begins at 2000. Restart is called partway through a test to check
 * that a value survives it, which is how these tests prove something was saved. Some tests set
 * common fields such as cash or careerProgress directly, to reach states that would otherwise take
 * many races.
 */
using UnityEngine;
using Xunit;

// Jobs 2 to 9: the menu's screens, run through the clicks and keys the example sends.
public class MenuJobTests : GameTest
{
	/// <summary>
	/// With no race run yet, the record shows dashes. The Coupe costs 25000, so the opening 2000 is
	/// refused and ownership stays false. Closing the warning is needed before the next Buy.
	/// </summary>
	[Fact]
	public void GarageBuysACarWhenCashAllowsAndBackPutsBackTheOwnedCar ()
	{
		Run ("GarageClicked");
		Assert.Equal ("------", menu.recordValue1.text);
		Assert.Equal (0.2f, menu.progressCarPower.bar.ClipRect.width);

		Run ("RightArrow");
		Assert.Equal ("Coupe", menu.carScript.name);
		Assert.True (menu.objLock.activeSelf && menu.btnBuy.gameObject.activeSelf);
		Assert.Equal ("Price : 25000$", menu.txtCarPrice.text);

		Run ("BuyClick");
		Assert.True (menu.notEnoughMoney.activeSelf);
		Assert.False (common.carItem [1].owned);
		Run ("CloseNotEnoughMoney");
		Assert.False (menu.notEnoughMoney.activeSelf);

		// Setting cash directly makes the purchase affordable: 30000 − 25000 leaves the 5000
		// checked below.
		common.cash = 30000;
		Run ("BuyClick");
		Assert.Equal (5000, common.cash);
		Assert.True (common.carItem [1].owned);
		Assert.False (menu.objLock.activeSelf);

		// After buying the Coupe, RightArrow shows the next car and Escape returns to Rookie, not
		// to the Coupe. The purchase alone therefore does not make the Coupe the car Escape
		// returns to.
		Run ("RightArrow", "Escape");
		Assert.Equal ("Rookie", menu.carScript.name);
		Restart ();
		Assert.True (common.carItem [1].owned);
		Assert.Equal (5000, common.cash);
	}

	/// <summary>
	/// Nitro levels cost 700 times the next level. From 2000, level 1 leaves 1300, and the 1400 for
	/// level 2 is then refused. One level of five shows as a 0.2 star height, and buying a level
	/// also equips it.
	/// </summary>
	[Fact]
	public void UpgradesBuyAndEquipUpToLevelFive ()
	{
		Run ("GarageClicked", "UpgradeClicked", "NitroClicked");
		Assert.Equal ("Longer Nitro Boost", menu.txtUpgradeDesc.text);
		Assert.Equal ("+50", menu.upgradeValue1.text);
		Assert.Equal (Color.green, menu.upgradeValue1.color);
		Assert.Equal ("700$", menu.txtUpgradePrice.text);
		Assert.True (menu.upgradeButton [2].selection.activeSelf);

		Run ("BuyClick");
		Assert.Equal (1300, common.cash);
		Assert.Equal (0.2f, menu.upgradeButtonStars [2].ClipRect.height);
		Assert.Equal (1, common.carItem [0].nitroUpgradeEquipped);
		Assert.Equal ("1400$", menu.txtUpgradePrice.text);

		Run ("BuyClick");
		Assert.True (menu.notEnoughMoney.activeSelf);
		Assert.Equal (1, common.carItem [0].nitroUpgrade);

		common.cash = 100000;
		// Five clicks are sent, but only levels 2 to 5 remain, so the fifth click buys nothing:
		// 1400 + 2100 + 2800 + 3500 = 9800 is taken.
		Run ("BuyClick", "BuyClick", "BuyClick", "BuyClick", "BuyClick");
		Assert.Equal (5, common.carItem [0].nitroUpgrade);
		Assert.Equal (100000 - 1400 - 2100 - 2800 - 3500, common.cash);
		// At level five there is no next price, so the price reads "---", the gain text is empty
		// and Buy is hidden.
		Assert.Equal ("---", menu.txtUpgradePrice.text);
		Assert.Equal ("", menu.upgradeValue1.text);
		Assert.False (menu.btnBuy.gameObject.activeSelf);
		Restart ();
		Assert.Equal (5, common.carItem [0].nitroUpgradeEquipped);
	}

	[Fact]
	public void WeightUpgradeShowsLostGripInTheNegativeColour ()
	{
		// The weight upgrade costs grip, so that gain is negative and red. The weight preview bar
		// reaches past the current bar, while the grip preview falls short of it.
		Run ("GarageClicked", "UpgradeClicked", "WeightClicked");
		Assert.Equal ("-48", menu.upgradeValue2.text);
		Assert.Equal (Color.red, menu.upgradeValue2.color);
		Assert.Equal ("-48", menu.upgradeValue3.text);
		Assert.True (menu.progressUpgradeWeight.preview.ClipRect.width > menu.progressUpgradeWeight.bar.ClipRect.width);
		Assert.True (menu.progressUpgradeGrip.preview.ClipRect.width < menu.progressUpgradeGrip.bar.ClipRect.width);
	}

	[Fact]
	public void UKeyShowsTheUpgradePanels ()
	{
		// U opens the upgrade panels straight from the main menu, without a Garage click first.
		Run ("U");
		Assert.True (menu.upgradeButtonsUI.gameObject.activeSelf && menu.upgradeButtonsBG.gameObject.activeSelf);
		Assert.False (menu.menuButtonsUI.gameObject.activeSelf);
	}

	[Fact]
	public void ColoursPreviewLockedBuyThemAndEquipOwnedOnes ()
	{
		// A locked colour is still previewed on the car (PearlWhite gives red 0.95), but buying it
		// with 2000 cash is refused.
		Run ("GarageClicked", "UpgradeClicked", "ColorClicked", "SetColor PearlWhite");
		Assert.Equal (0.95f, menu.carScript.baseColor.r);
		Assert.True (menu.btnBuy.gameObject.activeSelf);
		Run ("BuyClick");
		Assert.True (menu.notEnoughMoney.activeSelf);

		// Red costs 500 (2000 → 1500). It is stored as a bool under the colour's own name and
		// becomes the car's colour.
		Run ("CloseNotEnoughMoney", "SetColor Red", "BuyClick");
		Assert.Equal (1500, common.cash);
		Assert.True (common.LoadBool ("Red"));
		Assert.Equal ("Red", common.carItem [0].color);
		Assert.False (menu.btnBuy.gameObject.activeSelf);

		// Blue is only previewed, so Escape restores the equipped Red (red channel 0.85).
		Run ("SetColor Blue", "Escape");
		Assert.Equal (0.85f, menu.carScript.baseColor.r);
		// Back in the view, Buy pays neither for the car's own colour nor for the one left unbought.
		Run ("ColorClicked", "BuyClick");
		Assert.Equal (1500, common.cash);
		Assert.Equal ("Red", common.carItem [0].color);
		// Picking White equips it at no cost, so White is already owned. Cash stays 1500 through
		// Restart.
		Run ("SetColor White");
		Assert.Equal ("White", common.carItem [0].color);
		Restart ();
		Assert.Equal ("White", common.carItem [0].color);
		Assert.True (common.LoadBool ("Red"));
		Assert.Equal (1500, common.cash);
	}

	[Fact]
	public void CareerShowsTheNextRaceAndLetsOnlyReachedRacesBePicked ()
	{
		// With careerProgress 0, only stage 1 is shown on the map, and the next race is against
		// MIKE for 1000 over a quarter mile.
		Run ("CareerClicked");
		Assert.True (menu.careerMap.transform.FindChild ("stage 1").gameObject.activeSelf);
		Assert.False (menu.careerMap.transform.FindChild ("stage 2").gameObject.activeSelf);
		Assert.Equal ("STREET ROOKIES", menu.txtTeamName.text);
		Assert.Equal ("MIKE", menu.txtEnemyName.text);
		Assert.Equal ("1/4 MILE", menu.txtRaceLength.text);
		Assert.Equal ("1000$", menu.txtPrizeMoney.text);
		tk2dSprite avatar = menu.avatarsUI.transform.FindChild ("enemy 2/ButtonGraphic/starsUnactive (1)").GetComponent<tk2dSprite> ();
		Assert.Equal ("char 1_2", avatar.spriteName);
		Assert.Equal (0.75f, avatar.color.a);
		// The stage and enemy picked here are not yet reached, so the shown race stays MIKE.
		Run ("SelectStage3", "SelectEnemy2");
		Assert.Equal ("MIKE", menu.txtEnemyName.text);

		// Progress 14 reaches stage 3 but not stage 4. The selector moves to x 30 and the map's
		// clipped fill covers a third.
		common.careerProgress = 14;
		Run ("Escape", "CareerClicked");
		Assert.True (menu.careerMap.transform.FindChild ("stage 3").gameObject.activeSelf);
		Assert.False (menu.careerMap.transform.FindChild ("stage 4").gameObject.activeSelf);
		Assert.Equal (30f, menu.careerMap.transform.FindChild ("selector").position.x);
		Assert.Equal (1f / 3f, menu.careerMap.transform.FindChild ("clippedSprite").GetComponent<tk2dClippedSprite> ().ClipRect.width, 5);
		Assert.Equal ("VIC", menu.txtEnemyName.text);
		Assert.Equal ("6500$", menu.txtPrizeMoney.text);
		// Enemy 4 of this stage is beyond reach, so VIC stays shown. Enemy 2 can be picked, with
		// its lower prize of 1500 against 6500.
		Run ("SelectEnemy4");
		Assert.Equal ("VIC", menu.txtEnemyName.text);
		Run ("SelectEnemy2");
		Assert.Equal ("ALMA", menu.txtEnemyName.text);
		Assert.Equal ("1500$", menu.txtPrizeMoney.text);
		// Stage 1 can be revisited, and its shown race is a half-mile one against BIG JOE.
		Run ("SelectStage1");
		Assert.Equal ("BIG JOE", menu.txtEnemyName.text);
		Assert.Equal ("1/2 MILE", menu.txtRaceLength.text);
		// Stage 4 is refused, so the stage 1 team name stays shown.
		Run ("SelectStage4");
		Assert.Equal ("STREET ROOKIES", menu.txtTeamName.text);
	}

	[Fact]
	public void QuickRaceShowsItsPanelAndRaceButton ()
	{
		Run ("QuickRaceClicked");
		Assert.True (menu.quickRaceInfo.gameObject.activeSelf && menu.btnRace.gameObject.activeSelf && menu.btnBack.gameObject.activeSelf);
		Assert.False (menu.menuButtonsUI.gameObject.activeSelf);
	}

	[Fact]
	public void SettingsSwitchMusicAndSoundsAndSaveThem ()
	{
		// Music starts on at full volume, and switching it off drops the source to 0. Restart
		// shows that both flags and the volume were saved.
		Run ("SettingsClicked");
		Assert.True (menu.tableSettings.gameObject.activeSelf);
		Assert.Equal (1f, menu.audioSource.volume);
		Run ("SwitchMusic", "SwitchSounds");
		Assert.Equal (0f, menu.audioSource.volume);
		Restart ();
		Assert.False (common.music || common.sounds);
		Assert.Equal (0f, menu.audioSource.volume);
	}

	[Fact]
	public void EscapeGoesBackFromEachScreenAndQuitsFromTheMenu ()
	{
		// Escape steps back one level at a time: colour view to upgrades, then upgrades to the car
		// info with Back still shown.
		Run ("GarageClicked", "UpgradeClicked", "ColorClicked", "Escape");
		Assert.True (menu.infoTableUpgrade.gameObject.activeSelf);
		Run ("Escape");
		Assert.True (menu.infoTableCar.gameObject.activeSelf && menu.btnBack.gameObject.activeSelf);
		// Each pass escapes from the screen opened on the pass before (the garage on the first)
		// and checks that the main menu is back with every screen part hidden. It then opens the
		// next screen.
		foreach (string screen in new[] { "GarageClicked", "CareerClicked", "QuickRaceClicked", "SettingsClicked" })
		{
			Run ("Escape");
			Assert.True (menu.menuButtonsUI.gameObject.activeSelf);
			Assert.False (menu.btnBack.gameObject.activeSelf || menu.btnRace.gameObject.activeSelf || menu.careerMap.gameObject.activeSelf || menu.tableSettings.gameObject.activeSelf || menu.infoTableCar.gameObject.activeSelf);
			Run (screen);
		}
		// The loop leaves Settings open, so the first Escape returns to the menu and the second
		// one quits.
		Run ("Escape", "Escape");
		Assert.True (Host.quit);
	}

	[Fact]
	public void CareerWinShowsOnceAllRacesAreWonUntilClosed ()
	{
		// Progress 36 is saved and reloaded, which shows the career win panel at start. Closing it
		// is saved too, so it stays hidden after the next Restart.
		common.careerProgress = 36;
		common.SaveGame ();
		Restart ();
		Assert.True (menu.careerWin.activeSelf);
		Run ("CareerClicked");
		Assert.Equal ("THE KING", menu.txtEnemyName.text);
		Run ("CloseCareerWin");
		Assert.False (menu.careerWin.activeSelf);
		Restart ();
		Assert.False (menu.careerWin.activeSelf);
	}

	[Fact]
	public void BrowsingSkipsCarsNotOwnedOutsideTheGarage ()
	{
		// Outside the garage, arrows skip unowned cars and wrap: owning car 2 makes Right go
		// Rookie → Rally → Rookie, and Left wrap back to Rally.
		common.carItem [2].owned = true;
		Run ("RightArrow");
		Assert.Equal ("Rally", menu.carScript.name);
		Run ("RightArrow");
		Assert.Equal ("Rookie", menu.carScript.name);
		Run ("LeftArrow");
		Assert.Equal ("Rally", menu.carScript.name);
		// Inside the garage, every car is shown, so Left from Rally reaches the Coupe, and the
		// saved carSelected follows the shown car's index.
		Run ("GarageClicked", "LeftArrow");
		Assert.Equal ("Coupe", menu.carScript.name);
		Assert.Equal (1, PlayerPrefs.GetInt ("carSelected"));
	}
}
