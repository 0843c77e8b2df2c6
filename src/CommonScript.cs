/*
 * Holds the player's cash, cars, career and settings for the whole game through the static i,
 * which the first copy's Awake sets and keeps across scene loads. LoadGame fills this state from
 * PlayerPrefs, writing defaults first when no cash key exists. SaveCar, SaveGame and SaveBool
 * write it back under the same keys. Game reads the career tables and pays prizes, and Program's
 * clicks reach the public methods such as StartGame and the two switches.
 */
using UnityEngine;

// The game's kept state: loaded from PlayerPrefs when the game starts, kept across scenes and saved
// back as the game goes.
public class CommonScript : MonoBehaviour
{
	public static CommonScript i;

	/// <summary>
	/// Indexed by car id, the same index as carItem and carPrices.
	/// </summary>
	public GameObject[] cars;

	public AudioClip clipBtnClick;
	public AudioClip clipStartGame;
	public AudioClip clipBuyCar;
	public AudioClip clipShake;
	public AudioClip clipSpray;
	public AudioClip clipUpgrade;
	public AudioClip clipNitro;
	public AudioClip clipGearUp;
	public AudioClip clipGearDown;
	public AudioClip clipEngine1;
	public AudioClip clipSkid;
	public AudioClip clipLimitter1;

	[HideInInspector]
	public int cash;
	[HideInInspector]
	public int carSelected;
	[HideInInspector]
	public int careerProgress;
	[HideInInspector]
	public CarItem[] carItem;
	[HideInInspector]
	public bool music;
	[HideInInspector]
	public bool sounds;

	/// <summary>
	/// Settings for the next race, which Game reads when the race scene Awakes.
	/// </summary>
	[HideInInspector]
	public RaceLength raceLength;
	[HideInInspector]
	public Difficulty raceDifficulty;
	[HideInInspector]
	public bool career;
	[HideInInspector]
	public int careerStageSelected;
	[HideInInspector]
	public int careerEnemySelected;
	/// <summary>
	/// Set by Game.Awake; Program's Click tests it before reaching the player's car.
	/// </summary>
	[HideInInspector]
	public Game gameScript;

	/// <summary>
	/// Car 0 costs nothing and is owned from the first start.
	/// </summary>
	public int[] carPrices = { 0, 25000, 60000 };

	public string[] teamName = { "STREET ROOKIES", "NIGHT RUNNERS", "TORQUE CLUB", "BLUE FLAMES", "IRON HORSES", "KINGS OF THE STRIP" };

	public string[,] enemyName =
	{
		{ "MIKE", "TONY", "SARA", "LEO", "NINA", "BIG JOE" },
		{ "RAY", "DINA", "MAX", "OSCAR", "LILA", "SHADOW" },
		{ "PETE", "ALMA", "VIC", "HUGO", "TINA", "WRENCH" },
		{ "IVAN", "KATE", "OMAR", "LUKE", "ROSA", "BLAZE" },
		{ "DAN", "ELSA", "NICK", "ZOE", "OTTO", "HAMMER" },
		{ "REX", "MIA", "SAM", "VERA", "DUKE", "THE KING" }
	};

	// Each stage has four quarter-mile races, then two half-mile races.
	public RaceLength[] racesLength =
	{
		RaceLength.MILE_1_4, RaceLength.MILE_1_4, RaceLength.MILE_1_4, RaceLength.MILE_1_4, RaceLength.MILE_1_2, RaceLength.MILE_1_2,
		RaceLength.MILE_1_4, RaceLength.MILE_1_4, RaceLength.MILE_1_4, RaceLength.MILE_1_4, RaceLength.MILE_1_2, RaceLength.MILE_1_2,
		RaceLength.MILE_1_4, RaceLength.MILE_1_4, RaceLength.MILE_1_4, RaceLength.MILE_1_4, RaceLength.MILE_1_2, RaceLength.MILE_1_2,
		RaceLength.MILE_1_4, RaceLength.MILE_1_4, RaceLength.MILE_1_4, RaceLength.MILE_1_4, RaceLength.MILE_1_2, RaceLength.MILE_1_2,
		RaceLength.MILE_1_4, RaceLength.MILE_1_4, RaceLength.MILE_1_4, RaceLength.MILE_1_4, RaceLength.MILE_1_2, RaceLength.MILE_1_2,
		RaceLength.MILE_1_4, RaceLength.MILE_1_4, RaceLength.MILE_1_4, RaceLength.MILE_1_4, RaceLength.MILE_1_2, RaceLength.MILE_1_2
	};

	// The prize for the next unbeaten race, then the prize for a race won again.
	public int[] racePrize =
	{
		1000, 1200, 1400, 1600, 2000, 2500,
		3000, 3300, 3600, 3900, 4500, 5000,
		5500, 6000, 6500, 7000, 8000, 9000,
		10000, 11000, 12000, 13000, 14000, 15000,
		16000, 17000, 18000, 19000, 20000, 22000,
		24000, 26000, 28000, 30000, 35000, 50000
	};

	/// <summary>
	/// Game numbers a career race as careerStageSelected * 6 + careerEnemySelected across these
	/// tables. Stage 2, enemy 3 is race 15, a quarter mile that pays 7000 when it equals
	/// careerProgress and 1750 otherwise.
	/// </summary>
	public int[] racePrizeRepeat =
	{
		250, 300, 350, 400, 500, 600,
		750, 800, 900, 1000, 1100, 1250,
		1400, 1500, 1600, 1750, 2000, 2250,
		2500, 2750, 3000, 3250, 3500, 3750,
		4000, 4250, 4500, 4750, 5000, 5500,
		6000, 6500, 7000, 7500, 8500, 12500
	};

	// What the player has at the first start: the cash and car 0's colour.
	int startCash = 2000;
	/// <summary>
	/// Besides setting each car's colour, the first start writes a flag under this colour's name
	/// through SaveBool.
	/// </summary>
	string startColor = "White";

	AudioSource audioSource;

	void Awake ()
	{
		// The menu scene holds this object, so loading the menu again makes a second copy, which
		// gives way to the first.
		if (i)
		{
			Destroy (gameObject);
			return;
		}
		i = this;
		DontDestroyOnLoad (gameObject);

		audioSource = GetComponent<AudioSource> ();
		// LoadGame needs cars already set, because it sizes carItem from it.
		LoadGame ();
	}

	void LoadGame ()
	{
		// The first-start branch fills this array only to save defaults; the final loop replaces
		// every entry with what PlayerPrefs holds.
		carItem = new CarItem[cars.Length];

		// At the first start car 0 is owned, and every car is written, so that a record reads -1
		// (none yet) and not the 0 of a missing key.
		if (!PlayerPrefs.HasKey ("cash"))
		{
			for (int j = 0; j < cars.Length; j++)
			{
				carItem [j] = new CarItem ();
				carItem [j].color = startColor;
			}
			carItem [0].owned = true;
			cash = startCash;
			SaveBool (startColor, true);
			SaveBool ("music", true);
			SaveBool ("sounds", true);
			// Writes cash, careerProgress and every car, so both paths then read the same keys.
			// Nothing here writes carSelected, so it reads as 0.
			SaveGame ();
		}

		cash = PlayerPrefs.GetInt ("cash");
		carSelected = PlayerPrefs.GetInt ("carSelected");
		careerProgress = PlayerPrefs.GetInt ("careerProgress");
		music = LoadBool ("music");
		sounds = LoadBool ("sounds");

		for (int j = 0; j < cars.Length; j++)
			carItem [j] = LoadCarItem (j);
	}

	CarItem LoadCarItem (int id)
	{
		// Keys look like carItem[2].record1. A key never written reads as its default, 0 or false,
		// which is why the first start writes every car.
		string key = "carItem[" + id + "].";
		CarItem car = new CarItem ();
		car.owned = LoadBool (key + "owned");
		car.color = PlayerPrefs.GetString (key + "color");
		car.record1 = PlayerPrefs.GetFloat (key + "record1");
		car.record2 = PlayerPrefs.GetFloat (key + "record2");
		car.record3 = PlayerPrefs.GetFloat (key + "record3");
		car.engineUpgrade = PlayerPrefs.GetInt (key + "engineUpgrade");
		car.engineUpgradeEquipped = PlayerPrefs.GetInt (key + "engineUpgradeEquipped");
		car.gearboxUpgrade = PlayerPrefs.GetInt (key + "gearboxUpgrade");
		car.gearboxUpgradeEquipped = PlayerPrefs.GetInt (key + "gearboxUpgradeEquipped");
		car.nitroUpgrade = PlayerPrefs.GetInt (key + "nitroUpgrade");
		car.nitroUpgradeEquipped = PlayerPrefs.GetInt (key + "nitroUpgradeEquipped");
		car.tyresUpgrade = PlayerPrefs.GetInt (key + "tyresUpgrade");
		car.tyresUpgradeEquipped = PlayerPrefs.GetInt (key + "tyresUpgradeEquipped");
		car.weightUpgrade = PlayerPrefs.GetInt (key + "weightUpgrade");
		car.weightUpgradeEquipped = PlayerPrefs.GetInt (key + "weightUpgradeEquipped");
		return car;
	}

	// Engine.Finish reads the records back under these keys.
	public void SaveCar (int id)
	{
		string key = "carItem[" + id + "].";
		CarItem car = carItem [id];
		SaveBool (key + "owned", car.owned);
		PlayerPrefs.SetString (key + "color", car.color);
		PlayerPrefs.SetFloat (key + "record1", car.record1);
		PlayerPrefs.SetFloat (key + "record2", car.record2);
		PlayerPrefs.SetFloat (key + "record3", car.record3);
		PlayerPrefs.SetInt (key + "engineUpgrade", car.engineUpgrade);
		PlayerPrefs.SetInt (key + "engineUpgradeEquipped", car.engineUpgradeEquipped);
		PlayerPrefs.SetInt (key + "gearboxUpgrade", car.gearboxUpgrade);
		PlayerPrefs.SetInt (key + "gearboxUpgradeEquipped", car.gearboxUpgradeEquipped);
		PlayerPrefs.SetInt (key + "nitroUpgrade", car.nitroUpgrade);
		PlayerPrefs.SetInt (key + "nitroUpgradeEquipped", car.nitroUpgradeEquipped);
		PlayerPrefs.SetInt (key + "tyresUpgrade", car.tyresUpgrade);
		PlayerPrefs.SetInt (key + "tyresUpgradeEquipped", car.tyresUpgradeEquipped);
		PlayerPrefs.SetInt (key + "weightUpgrade", car.weightUpgrade);
		PlayerPrefs.SetInt (key + "weightUpgradeEquipped", car.weightUpgradeEquipped);
	}

	/// <summary>
	/// carSelected, music and sounds are not written here; the two switches save their own flags.
	/// </summary>
	public void SaveGame ()
	{
		PlayerPrefs.SetInt ("cash", cash);
		PlayerPrefs.SetInt ("careerProgress", careerProgress);
		for (int j = 0; j < carItem.Length; j++)
			SaveCar (j);
	}

	public bool LoadBool (string key)
	{
		// Only a stored 1 is true; a missing key reads 0, so false.
		return PlayerPrefs.GetInt (key) == 1;
	}

	public void SaveBool (string key, bool value)
	{
		PlayerPrefs.SetInt (key, value ? 1 : 0);
	}

	public float RoundTo3D (float value)
	{
		// Keeps three decimals: 12.34567 becomes 12345.67, rounds to 12346, then 12.346.
		return Mathf.Round (value * 1000f) / 1000f;
	}

	public void playSound (AudioClip clip, float volume)
	{
		if (sounds)
			audioSource.PlayOneShot (clip, volume);
	}

	public void StartGame ()
	{
		// The race scene loads at the start of the next Host frame, not during this call.
		Application.LoadLevel ("Game");
	}

	// The settings table's switches. Music plays in the menu, at full volume or none.
	public void SwitchMusic ()
	{
		music = !music;
		SaveBool ("music", music);
		// The MenuScript lookup means this switch needs the menu scene.
		FindObjectOfType<MenuScript> ().audioSource.volume = music ? 1 : 0;
		playSound (clipBtnClick, 1f);
	}

	public void SwitchSounds ()
	{
		sounds = !sounds;
		SaveBool ("sounds", sounds);
		// The click comes after the toggle, so switching sounds off is silent and switching them
		// on is heard.
		playSound (clipBtnClick, 1f);
	}
}
