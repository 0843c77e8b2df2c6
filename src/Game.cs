using UnityEngine;
using System.Collections;

// The race scene: the player's car against an opponent over the chosen length.
public class Game : MonoBehaviour
{
	public tk2dTextMesh textShift;
	public tk2dTextMesh txtGear;
	public tk2dTextMesh txtSpeed;
	// The rpm needle.
	public tk2dSprite sprite;
	// The traction light.
	public GameObject tcObj;

	// Launch windows as shares of the limiter's rpm, read by Engine.ChangeGear.
	public float perfectStart = 0.7f;
	public float perfectStartRange = 0.1f;
	public float goodStartRange = 0.2f;

	[HideInInspector]
	public bool started;
	[HideInInspector]
	public bool paused;

	[HideInInspector]
	public Engine player;
	[HideInInspector]
	public Engine enemy;

	float raceDistance;

	void Awake ()
	{
		CommonScript.i.gameScript = this;

		player = SpawnCar (Vector3.zero);
		player.SetColor (CommonScript.i.carItem [CommonScript.i.carSelected].color);
		player.UpdateUpgrades ();
		player.InitGameFeatures ();

		// The opponent drives the same car on its base stats.
		enemy = SpawnCar (new Vector3 (0f, 3f, 0f));
		enemy.AI = true;
		enemy.automaticGearbox = true;
		enemy.autoGas = true;
		enemy.AIDifficulty = CommonScript.i.raceDifficulty;
		enemy.UpdateEnemyUpgrades ();
		enemy.SetRandomColor ();
		enemy.InitGameFeatures ();

		if (CommonScript.i.raceLength == RaceLength.MILE_1_4)
			raceDistance = 402.336f;
		else if (CommonScript.i.raceLength == RaceLength.MILE_1_2)
			raceDistance = 804.672f;
		else
			raceDistance = 1609.344f;

		StartCoroutine (Countdown ());
	}

	Engine SpawnCar (Vector3 position)
	{
		GameObject car = Instantiate (CommonScript.i.cars [CommonScript.i.carSelected], position, Quaternion.identity) as GameObject;
		Engine carScript = car.GetComponent<Engine> ();
		carScript.menu = false;
		carScript.game = this;
		return carScript;
	}

	IEnumerator Countdown ()
	{
		for (int count = 3; count > 0; count--)
		{
			textShift.text = "" + count;
			yield return new WaitForSeconds (1f);
		}
		textShift.text = LocalizationManager.i.GetText ("GO");
		started = true;
		enemy.GearUp ();
	}

	void Update ()
	{
		if (!started)
			return;

		// The player is checked first, so a car crossing in the same frame as the opponent wins.
		if (!player.finished && player.distance >= raceDistance)
		{
			player.Finish ();
			StartCoroutine (EndRace (!enemy.finished));
		}

		if (!enemy.finished && enemy.distance >= raceDistance)
			enemy.Finish ();
	}

	IEnumerator EndRace (bool won)
	{
		// A won career race pays the full prize and moves the career on when it was the next unbeaten
		// race, and the repeat prize otherwise. A quick race pays nothing.
		if (won && CommonScript.i.career)
		{
			int race = CommonScript.i.careerStageSelected * 6 + CommonScript.i.careerEnemySelected;
			if (race == CommonScript.i.careerProgress)
			{
				CommonScript.i.cash += CommonScript.i.racePrize [race];
				CommonScript.i.careerProgress++;
			} else
			{
				CommonScript.i.cash += CommonScript.i.racePrizeRepeat [race];
			}
		}

		textShift.text = LocalizationManager.i.GetText (won ? "YOU_WIN" : "YOU_LOSE") + " " + CommonScript.i.RoundTo3D (player.raceTime) + "s";
		textShift.color = won ? Color.green : Color.red;
		CommonScript.i.SaveGame ();

		yield return new WaitForSeconds (3f);
		Application.LoadLevel ("Menu");
	}
}
