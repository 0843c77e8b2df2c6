/*
 * Plays races frame by frame through Host.Frame, sending the player's throttle, gear and nitro
 * commands with Run while the enemy is driven by AI. It checks what a finished race pays and
 * records, how starts and shifts are rated, and when gear changes and nitro are refused. It also
 * checks the car inspector's Simulate output. Most tests start a race from the menu with
 * QuickRaceClicked or CareerClicked followed by Race, then read the race scene through game.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Jobs 10 and 11: the race scene that Race loads, and the car inspector's simulation.
public class RaceTests : GameTest
{
	/// <summary>
	/// Read through CommonScript.i on every use, so it always gives the Game of the scene loaded at
	/// that moment, including after a race returns to the menu.
	/// </summary>
	static Game game
	{
		get { return CommonScript.i.gameScript; }
	}

	static void Frames (int count)
	{
		for (int frame = 0; frame < count; frame++)
			Host.Frame (Program.FRAME);
	}

	/// <summary>
	/// RPM as a fraction of rpmValue, the scale on which perfectStart and perfectShift are
	/// compared.
	/// </summary>
	static float Progress (Engine car)
	{
		return car.rpm / car.rpmValue;
	}

	// Waits out the countdown, revs to the perfect start and launches, then shifts at the perfect point
	// (or stays in first gear) until the menu is back. Returns the result the race showed.
	static string Drive (bool shift)
	{
		// 180 frames pass before the throttle, to wait out the countdown.
		Frames (180);
		Run ("ThrottlePress");
		Engine car = game.player;
		while (Progress (car) < game.perfectStart)
			Frames (1);
		Run ("GearUp");
		string result = null;
		// The loop runs while game still tests true and stops after at most 3600 frames. The text
		// last read before the race scene goes is the result returned.
		for (int frame = 0; game && frame < 60 * 60; frame++)
		{
			// After an upshift, 30 frames pass before the next check, so no second GearUp is sent
			// while the change is still running. Such a GearUp would be refused.
			if (shift && Progress (car) >= car.perfectShift && car.currentGear < car.gearRatio.Count)
			{
				Run ("GearUp");
				Frames (30);
			}
			result = game.textShift.text;
			Frames (1);
		}
		Assert.NotNull (menu);
		return result;
	}

	void UpgradeEngine ()
	{
		// Level 5 is both bought and equipped, which gives the player 150 hp against the enemy's
		// 100.
		common.carItem [0].engineUpgrade = 5;
		common.carItem [0].engineUpgradeEquipped = 5;
	}

	/// <summary>
	/// A quick race win keeps cash at 2000 and saves record1 under its own pref key. record2 stays
	/// -1, and the garage shows the record rounded by RoundTo3D. A later loss in first gear leaves
	/// the record unchanged.
	/// </summary>
	[Fact]
	public void QuickRaceWonSavesTheRecordOnlyWhenBetterAndPaysNothing ()
	{
		UpgradeEngine ();
		common.carItem [0].color = "Red";
		Run ("QuickRaceClicked", "Race");
		Assert.Equal (150f, game.player.upgradedHP);
		Assert.Equal (0.85f, game.player.baseColor.r);
		Assert.False (game.player.menu || game.player.AI);
		Assert.True (game.enemy.AI && game.enemy.automaticGearbox && game.enemy.autoGas);
		Assert.Equal (100f, game.enemy.upgradedHP);
		Assert.Equal (Difficulty.EASY, game.enemy.AIDifficulty);

		Assert.StartsWith ("YOU WIN", Drive (true));
		float record = common.carItem [0].record1;
		Assert.True (record > 5f && record < 20f);
		Assert.Equal (record, PlayerPrefs.GetFloat ("carItem[0].record1"));
		Assert.Equal (-1f, common.carItem [0].record2);
		Assert.Equal (2000, common.cash);
		Run ("GarageClicked");
		Assert.Equal (common.RoundTo3D (record) + "s", menu.recordValue1.text);

		Run ("Escape", "QuickRaceClicked", "Race");
		Assert.StartsWith ("YOU LOSE", Drive (false));
		Assert.Equal (record, common.carItem [0].record1);
	}

	/// <summary>
	/// Prize trace: the first win pays the full 1000 (2000 → 3000) and advances progress to 1.
	/// Repeating enemy 1 pays 250 (→ 3250) and leaves progress alone. A loss pays nothing.
	/// </summary>
	[Fact]
	public void CareerPaysTheFullPrizeForTheNextRaceThenTheRepeatPrizeAndNothingForALoss ()
	{
		UpgradeEngine ();
		Run ("CareerClicked", "Race");
		Assert.True (common.career);
		Assert.StartsWith ("YOU WIN", Drive (true));
		Assert.Equal (3000, common.cash);
		Assert.Equal (1, common.careerProgress);

		Run ("CareerClicked", "SelectEnemy1", "Race");
		Assert.StartsWith ("YOU WIN", Drive (true));
		Assert.Equal (3250, common.cash);
		Assert.Equal (1, common.careerProgress);

		Run ("CareerClicked", "Race");
		Assert.StartsWith ("YOU LOSE", Drive (false));
		Restart ();
		Assert.Equal (3250, common.cash);
		Assert.Equal (1, common.careerProgress);
	}

	[Fact]
	public void CareerRaceTakesItsOwnLength ()
	{
		// At progress 4 the race is half a mile, about 804.7 m, so 500 m is short of the line and
		// 805 m crosses it. The finish is checked on the next frame.
		common.careerProgress = 4;
		Run ("CareerClicked", "Race", "wait 3");
		Assert.Equal (RaceLength.MILE_1_2, common.raceLength);
		game.player.distance = 500f;
		Frames (1);
		Assert.False (game.player.finished);
		game.player.distance = 805f;
		Frames (1);
		Assert.True (game.player.finished);
	}

	/// <summary>
	/// Gear 0 rates the start and gear 1 rates the shift. Each progress value sits just on one side
	/// of a rating's boundary.
	/// </summary>
	[Theory]
	[InlineData (0, 0.749f, "PERFECT START")]
	[InlineData (0, 0.649f, "GOOD START")]
	[InlineData (0, 0.549f, "SLOW START")]
	[InlineData (0, 0.851f, "WHEELSPIN")]
	[InlineData (1, 0.849f, "PERFECT SHIFT")]
	[InlineData (1, 0.701f, "GOOD SHIFT")]
	[InlineData (1, 0.699f, "EARLY SHIFT")]
	[InlineData (1, 0.901f, "LATE SHIFT")]
	public void StartsAndShiftsAreRatedByTheRpm (int gear, float progress, string rating)
	{
		Run ("QuickRaceClicked", "Race");
		game.player.currentGear = gear;
		game.player.rpm = progress * game.player.rpmValue;
		Run ("GearUp");
		Assert.Equal (rating, game.textShift.text);
	}

	[Fact]
	public void GearChangesAreRefusedNearTheLimiterAndDuringAnotherChange ()
	{
		Run ("QuickRaceClicked", "Race");
		Engine car = game.player;
		car.currentGear = 2;
		// At 0.95 of rpmValue a downshift is refused, while at 0.5 it is accepted.
		car.rpm = 0.95f * car.rpmValue;
		Run ("GearDown", "wait 0.1");
		Assert.Equal (2, car.currentGear);
		car.rpm = 0.5f * car.rpmValue;
		Run ("GearDown", "wait 0.1");
		Assert.Equal (1, car.currentGear);

		// The first wait lets the downshift finish. Of two GearUps sent back to back, only the
		// first is taken, so one shift is counted.
		Run ("wait 1", "GearUp", "GearUp", "wait 1");
		Assert.Equal (2, car.currentGear);
		Assert.Equal (1, car.shiftCount);
	}

	// Launched the same way, the car goes as far with nitro fired as without when no nitro is bought;
	// one level burns for one second.
	[Fact]
	public void NitroLastsWhatItsUpgradesGive ()
	{
		float plain = DistanceAfterLaunch (false, 0);
		Assert.Equal (plain, DistanceAfterLaunch (true, 0));
		Assert.True (DistanceAfterLaunch (true, 1) > plain);
	}

	float DistanceAfterLaunch (bool nitro, int nitroLevel)
	{
		common.carItem [0].nitroUpgradeEquipped = nitroLevel;
		Run ("QuickRaceClicked", "Race", "ThrottlePress");
		Engine car = game.player;
		// Grip enough that the boost does not spin the wheels.
		car.upgradedGrip = 100000f;
		car.rpm = game.perfectStart * car.rpmValue;
		// The plain run waits about one frame instead, so both runs pass the same time before the
		// frames that follow.
		Run ("GearUp", nitro ? "ActivateNitro" : "wait 0.0167");
		GameObject flame = car.transform.FindChild ("nitro").gameObject;
		// After 54 more frames the flame shows only when nitro was fired with a level bought.
		// After 12 more frames it is always out.
		Frames (54);
		Assert.Equal (nitro && nitroLevel > 0, flame.activeSelf);
		Frames (12);
		Assert.False (flame.activeSelf);
		float distance = car.distance;
		// Loading the menu ends the race, so the next call starts again from the menu.
		Host.LoadScene ("Menu");
		return distance;
	}

	[Fact]
	public void SimulateGivesTheAccelerationAndDistanceTimes ()
	{
		// Takes every number followed by "s" in the Simulate output, parsed with the invariant
		// culture so "." is read as the decimal point. The first two times and the last three must
		// each rise.
		float[] times = Regex.Matches (Run ("Simulate 0"), @"([\d.]+)s").Select (m => float.Parse (m.Groups [1].Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray ();
		Assert.Equal (5, times.Length);
		Assert.True (0 < times [0] && times [0] < times [1]);
		Assert.True (0 < times [2] && times [2] < times [3] && times [3] < times [4]);
	}
}
