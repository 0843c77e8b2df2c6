/*
 * Builds the menu and race scenes in code. Register maps each scene name to a builder, and
 * Host.LoadScene runs the builder and only then Awakes the new behaviours, so every reference set
 * here is in place before any Awake reads it. Menu makes CommonScript with its clips and three car
 * prefabs, then the menu's tree with its fields wired to named children; Race makes the race HUD.
 * Car and ColorItem objects go through Host.MakePrefab, so they stay out of the scene's objects.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// The menu and race scenes and the car and colour-item prefabs, as the editor would load them: the
// references the scripts expect, the children they find by name, blank sprites and clips.
public static class Scenes
{
	/// <summary>
	/// Program.Start calls this before loading "Menu"; "Game" is the name that
	/// CommonScript.StartGame passes to Application.LoadLevel to reach the race.
	/// </summary>
	public static void Register ()
	{
		Host.scenes ["Menu"] = Menu;
		Host.scenes ["Game"] = Race;
	}

	static void Menu ()
	{
		// On a later reload of the menu, this new copy is destroyed by CommonScript.Awake and the
		// kept one stays.
		GameObject common = new GameObject ("CommonScript");
		common.AddComponent<AudioSource> ();
		CommonScript commonScript = common.AddComponent<CommonScript> ();
		// Every public AudioClip field gets a blank clip named after the field, so a clip field
		// added to CommonScript needs no change here.
		foreach (FieldInfo field in typeof (CommonScript).GetFields ())
		{
			if (field.FieldType == typeof (AudioClip))
				field.SetValue (commonScript, new AudioClip { name = field.Name });
		}
		// The index is the car id shared with carItem, carPrices and "Simulate N". Ratios come one
		// per gear, so Rookie has five gears and the others six. CommonScript.Awake sizes carItem
		// from this array, which works because Awake runs after this builder returns.
		commonScript.cars = new GameObject[]
		{
			Car ("Rookie", 100f, 1200f, 5000f, Drive.RWD, 3.5f, 2.2f, 1.5f, 1.15f, 0.9f),
			Car ("Coupe", 160f, 1300f, 6500f, Drive.RWD, 3.4f, 2.3f, 1.6f, 1.2f, 0.95f, 0.8f),
			Car ("Rally", 220f, 1400f, 8500f, Drive.AWD, 3.3f, 2.2f, 1.6f, 1.25f, 1f, 0.85f)
		};

		GameObject root = new GameObject ("Menu");
		root.AddComponent<AudioSource> ().volume = 0;
		MenuScript menu = root.AddComponent<MenuScript> ();
		Child (root, "carSpawn").transform.localPosition = new Vector3 (0, 10, 0);
		// Each public UIElement field of MenuScript gets a child of the same name. The calls below
		// hang texts and bars on menu fields, and Child throws on a null parent, so this loop must
		// come first.
		foreach (FieldInfo field in typeof (MenuScript).GetFields ())
		{
			if (field.FieldType == typeof (UIElement))
				field.SetValue (menu, Child<UIElement> (root, field.Name));
		}

		menu.txtCash = Text (menu.moneyTable, "txtCash");
		menu.positiveUpgradeColor = Color.green;
		menu.negativeUpgradeColor = Color.red;
		menu.objLock = Child (root, "objLock");
		menu.txtCarPrice = Text (menu.objLock, "txtCarPrice");
		Text (menu.btnBuy, "label").text = "BUY";
		Text (menu.btnRace, "label").text = "RACE";

		menu.recordValue1 = Text (menu.infoTableCar, "record 1/4 mile");
		menu.recordValue2 = Text (menu.infoTableCar, "record 1/2 mile");
		menu.recordValue3 = Text (menu.infoTableCar, "record 1 mile");
		menu.progressCarPower = Bar (menu.infoTableCar, "power");
		menu.progressCarGrip = Bar (menu.infoTableCar, "grip");
		menu.progressCarWeight = Bar (menu.infoTableCar, "weight");

		menu.txtUpgradeDesc = Text (menu.infoTableUpgrade, "txtUpgradeDesc");
		menu.upgradeValue1 = Text (menu.infoTableUpgrade, "upgrade power");
		menu.upgradeValue2 = Text (menu.infoTableUpgrade, "upgrade grip");
		menu.upgradeValue3 = Text (menu.infoTableUpgrade, "upgrade weight");
		menu.txtUpgradePrice = Text (menu.infoTableUpgrade, "txtUpgradePrice");
		menu.progressUpgradePower = Bar (menu.infoTableUpgrade, "power");
		menu.progressUpgradeGrip = Bar (menu.infoTableUpgrade, "grip");
		menu.progressUpgradeWeight = Bar (menu.infoTableUpgrade, "weight");
		List<UpgradeButton> upgradeButtons = new List<UpgradeButton> ();
		// Five buttons in UpgradeType's order; only the engine button starts with its selection
		// shown, so Screen lists it as picked.
		foreach (string type in new string[] { "engine", "transmission", "nitro", "tyres", "weight" })
		{
			UpgradeButton button = Child<UpgradeButton> (menu.upgradeButtonsUI, type);
			GameObject graphic = Child (button, "ButtonGraphic");
			Child<tk2dClippedSprite> (graphic, "starsActive");
			button.selection = Child (graphic, "selected");
			button.selection.SetActive (type == "engine");
			upgradeButtons.Add (button);
		}
		menu.upgradeButton = upgradeButtons.ToArray ();

		menu.txtTeamName = Text (menu.careerInfo, "txtTeamName");
		menu.txtEnemyName = Text (menu.careerInfo, "txtEnemyName");
		menu.txtRaceLength = Text (menu.careerInfo, "txtRaceLength");
		menu.txtPrizeMoney = Text (menu.careerInfo, "txtPrizeMoney");
		Child<tk2dSprite> (menu.careerMap, "sprite");
		Child<tk2dClippedSprite> (menu.careerMap, "clippedSprite");
		// Six stage markers at local x 10 to 60.
		for (int stage = 1; stage <= 6; stage++)
		{
			tk2dSprite marker = Child<tk2dSprite> (menu.careerMap, "stage " + stage);
			marker.SetSprite ("marker");
			marker.transform.localPosition = new Vector3 (stage * 10, 0, 0);
		}
		Child (menu.careerMap, "selector");
		Child (menu.careerMap, "btns");
		for (int enemy = 1; enemy <= 6; enemy++)
			Child<tk2dSprite> (Child (Child<tk2dUIToggleButton> (menu.avatarsUI, "enemy " + enemy), "ButtonGraphic"), "starsUnactive (1)");
		Child (menu.avatarsUI, "btns");

		menu.colorsScrol = Child<tk2dUIScrollableArea> (menu.tableColor, "colors");
		Child (menu.colorsScrol, "Content");
		// The colour cell template, kept out of the scene.
		menu.colorPrefab = ColorItem ();

		// Both message overlays are built with their text and then hidden, so Screen skips them
		// until something shows them.
		menu.notEnoughMoney = Child (root, "notEnoughMoney");
		Text (menu.notEnoughMoney, "message").text = "NOT ENOUGH MONEY";
		menu.notEnoughMoney.SetActive (false);
		menu.careerWin = Child (root, "careerWin");
		Text (menu.careerWin, "message").text = "ALL 36 CAREER RACES WON!";
		menu.careerWin.SetActive (false);
	}

	/// <summary>
	/// No CommonScript is built here: Game.Awake reads CommonScript.i, the menu's kept object, so
	/// this scene works only after the menu has loaded.
	/// </summary>
	static void Race ()
	{
		GameObject root = new GameObject ("Game");
		Game game = root.AddComponent<Game> ();
		game.textShift = Text (root, "textShift");
		game.txtGear = Text (root, "txtGear");
		game.txtSpeed = Text (root, "txtSpeed");
		game.sprite = Child<tk2dSprite> (root, "rpmNeedle");
		game.tcObj = Child (root, "tractionLight");
	}

	// A car prefab: HP, mass, grip, drive and gear ratios, and five levels of each upgrade.
	static GameObject Car (string name, float HP, float mass, float grip, Drive drive, params float[] gearRatio)
	{
		// Upgrade values scale with the car. Rookie's 100 HP gives 10 per engine level, and its
		// mass of 1200 gives 24 per weight level. The gearbox and nitro values are the same for
		// every car.
		GameObject car = new GameObject (name);
		Engine engine = car.AddComponent<Engine> ();
		engine.HP = HP;
		engine.mass = mass;
		engine.tractionTreshold = grip;
		engine.drive = drive;
		engine.gearRatio = new List<float> (gearRatio);
		engine.engineUpgrades = Upgrades (HP * 0.1f, 1000);
		engine.gearboxUpgrades = Upgrades (0.05f, 800);
		engine.nitroUpgrades = Upgrades (10f, 700);
		engine.tyresUpgrades = Upgrades (grip * 0.05f, 600);
		engine.weightUpgrades = Upgrades (mass * 0.02f, 900);

		GameObject chasis = Child (car, "chasis");
		Child<tk2dSprite> (chasis, "diffuse");
		Child<tk2dSprite> (chasis, "gloss");
		Child<tk2dSprite> (chasis, "gloss2");
		Child (chasis, "racer");
		Child<Rotate> (Child (Child (car, "tyres_F"), "GameObject"), "rims");
		Child<Rotate> (Child (Child (car, "tyres_R"), "GameObject"), "rims");
		Child (car, "nitro");
		Child<ParticleSystem> (car, "smoke");
		// The template is never Awaked or updated; Game and Simulate run on instantiated copies.
		Host.MakePrefab (car);
		return car;
	}

	// Five levels of the same value, each dearer than the one before.
	static List<CarUpgrade> Upgrades (float value, int price)
	{
		// The price grows with the level: a base of 1000 gives 1000, 2000, 3000, 4000 and 5000.
		List<CarUpgrade> upgrades = new List<CarUpgrade> ();
		for (int level = 1; level <= 5; level++)
			upgrades.Add (new CarUpgrade { value = value, price = price * level });
		return upgrades;
	}

	static ColorItem ColorItem ()
	{
		GameObject obj = new GameObject ("colorItem");
		ColorItem item = obj.AddComponent<ColorItem> ();
		item.spriteDiffuse = Child<tk2dSprite> (obj, "diffuse");
		item.spriteGloss = Child<tk2dSprite> (obj, "gloss");
		item.spriteGloss2 = Child<tk2dSprite> (obj, "gloss2");
		item.objLock = Child (obj, "lock");
		item.txtPrice = Text (item.objLock, "price");
		item.selection = Child (obj, "selection");
		Host.MakePrefab (obj);
		return item;
	}

	static GameObject Child (Object parent, string name)
	{
		GameObject obj = new GameObject (name);
		// The parent may be a GameObject or any Component; anything else fails the cast.
		obj.transform.parent = parent is GameObject ? ((GameObject)parent).transform : ((Component)parent).transform;
		return obj;
	}

	static T Child<T> (Object parent, string name) where T : Component, new()
	{
		return Child (parent, name).AddComponent<T> ();
	}

	static tk2dTextMesh Text (Object parent, string name)
	{
		return Child<tk2dTextMesh> (parent, name);
	}

	static ProgressBar Bar (Object parent, string name)
	{
		ProgressBar bar = Child<ProgressBar> (parent, name);
		bar.bar = Child<tk2dClippedSprite> (bar, "bar");
		bar.preview = Child<tk2dClippedSprite> (bar, "preview");
		return bar;
	}
}
