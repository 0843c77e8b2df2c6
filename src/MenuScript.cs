/*
 * Runs the main menu scene of a car racing game. It moves between menu, garage, upgrade, colour,
 * settings, career and quick-race views by showing and hiding groups of UIElement panels, and it
 * records the active view in the integer field mode. Awake builds the panels, the colour palette
 * and the displayed car, then enters the menu view. Back, BuyClick, Race and the car arrows all
 * branch on mode, so each Mode method sets mode before its view is used. The displayed car is a
 * fresh instance respawned by LoadCar. Its Engine component supplies the base stats and upgrade
 * tables, while purchases change CommonScript.i and are saved through it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Threading;

public class MenuScript : MonoBehaviour
{
    /// <summary>
    /// The car instance on display. LoadCar destroys it and replaces it each time the selection
    /// changes, and OnDisable destroys it.
    /// </summary>
    GameObject car;
    /// <summary>
    /// The Engine component of the displayed car, reassigned by LoadCar. The stat getters, the
    /// upgrade tables and the colour preview all read or write it, so they depend on LoadCar having
    /// run first.
    /// </summary>
    [HideInInspector]
    public Engine carScript;

    /// <summary>
    /// The child named "carSpawn", looked up in Awake. LoadCar places every car relative to it.
    /// </summary>
    Transform spawn;

	/// <summary>
	/// Indices 0 to 4 stand for engine, gearbox, nitro, tyres and weight, in that order, both in
	/// ActivateUpgradeButton and in UpdateUpgradeLevels.
	/// </summary>
	public UpgradeButton[] upgradeButton;
	/// <summary>
	/// InitUI replaces this array with the "ButtonGraphic/starsActive" sprite of each upgrade
	/// button, so anything assigned in the inspector is overwritten.
	/// </summary>
	public tk2dClippedSprite[] upgradeButtonStars;
	/// <summary>
	/// InitColors clones this prefab once for every CarMaterial found.
	/// </summary>
	public ColorItem colorPrefab;
	public tk2dUIScrollableArea colorsScrol;

    //ui elements
    public UIElement menuButtonsUI;
    public UIElement upgradeButtonsUI;
    public UIElement upgradeButtonsBG;
    public UIElement btnBack;
    public UIElement btnUnequip;
    public UIElement btnBuy;
    public UIElement btnSettings;
    public UIElement infoTableUpgrade;
    public UIElement moneyTable;
    public UIElement btnUpgrade;
    public UIElement btnRace;
    public UIElement infoTableCar;
    public UIElement btnNextCar;
    public UIElement btnPreviousCar;
    public UIElement avatarsUI;
    public UIElement avatarsBG;
    public UIElement careerMap;
    public UIElement careerInfo;
    public UIElement quickRaceInfo;
    public UIElement btnColor;
    public UIElement tableColor;
    public UIElement tableSettings;

	/// <summary>
	/// The car panel bars show a single value. The upgrade panel bars show the current value
	/// together with the value after the next upgrade.
	/// </summary>
	public ProgressBar progressCarPower;
	public ProgressBar progressCarGrip;
	public ProgressBar progressCarWeight;

	public ProgressBar progressUpgradePower;
	public ProgressBar progressUpgradeGrip;
	public ProgressBar progressUpgradeWeight;

	/// <summary>
	/// These three texts show the power, grip and weight change of the highlighted upgrade type,
	/// and are left empty when there is nothing to show.
	/// </summary>
	public tk2dTextMesh upgradeValue1;
	public tk2dTextMesh upgradeValue2;
	public tk2dTextMesh upgradeValue3;

	/// <summary>
	/// Best times taken from CarItem.record1 to record3. A negative record is shown as dashes.
	/// </summary>
	public tk2dTextMesh recordValue1;
	public tk2dTextMesh recordValue2;
	public tk2dTextMesh recordValue3;

	/// <summary>
	/// Gains are drawn in positiveUpgradeColor and losses in negativeUpgradeColor. For the weight
	/// upgrade, the lower weight gets the positive colour.
	/// </summary>
	public Color positiveUpgradeColor;
	public Color negativeUpgradeColor;
	public GameObject objLock;
	public tk2dTextMesh txtCarPrice;
	public tk2dTextMesh txtCash;
	public tk2dTextMesh txtUpgradePrice;
	public tk2dTextMesh txtUpgradeDesc;

	public tk2dTextMesh txtEnemyName;
	public tk2dTextMesh txtTeamName;
	public tk2dTextMesh txtPrizeMoney;
	public tk2dTextMesh txtRaceLength;

	public GameObject notEnoughMoney;
	public GameObject careerWin;

	/// <summary>
	/// MODE_MENU has no initialiser, so it is 0, which is also the default of mode. A fresh
	/// component therefore counts as being in menu mode even before ModeMenu runs.
	/// </summary>
	private int MODE_MENU;
	private int MODE_GARAGE = 1;
	private int MODE_UPGRADE = 2;
	private int MODE_SETTINGS = 3;
	private int MODE_CAREER = 4;
	private int MODE_QUICK_RACE = 5;
	private int MODE_COLOR = 6;

	/// <summary>
	/// The current view. Back, BuyClick, Race, LoadCar, NextCar and PreviousCar all choose their
	/// behaviour from it.
	/// </summary>
	private int mode;

	/// <summary>
	/// The car index remembered when the garage opens. ModeMenu falls back to it if the player
	/// leaves while an unowned car is on display. It is 0 until the garage has been visited.
	/// </summary>
	private int lastSelected;

	/// <summary>
	/// Stage markers in the child order of careerMap. SelectStage treats index i as stage i when it
	/// activates markers and moves the selector.
	/// </summary>
	List<Transform> mapPoints;
	/// <summary>
	/// Enemy toggles taken from avatarsUI. Index i is the enemy slot within the selected stage.
	/// </summary>
	List<tk2dUIToggleButton> enemyButtons;
	Transform mapSelector;

	/// <summary>
	/// The map overlay whose clip width grows with the selected stage, set in SetEnemyButtons.
	/// </summary>
	tk2dClippedSprite mapClipped;

	[HideInInspector]
	public AudioSource audioSource;


	/// <summary>
	/// Every CarMaterial found under the Resources path "CarMaterials", loaded once by InitColors.
	/// </summary>
	CarMaterial[] carMaterials;

	/// <summary>
	/// One swatch per material, stored group by group in sorted order. colorSelected is an index
	/// into this list.
	/// </summary>
	List<ColorItem> colorItems;

	/// <summary>
	/// Parallel scratch lists filled by SetMaterialList. The sort swaps all three together, so
	/// entry k always describes the same material.
	/// </summary>
	List<int> materialIndexList;
	List<float> materialHueList;
	List<float> materialValueList;

	/// <summary>
	/// The order of calls matters. InitUI fills upgradeButtonStars and InitColors fills colorItems,
	/// and both must exist before LoadCar, which calls SelectColor and UpdateUpgradeLevels.
	/// ModeMenu comes last because it may reload the car.
	/// </summary>
	void Awake ()
	{
		//default values
		CommonScript.i.raceLength = RaceLength.MILE_1_4;
		CommonScript.i.raceDifficulty = Difficulty.EASY;

		// Finds the car spawn point by name. LoadCar needs it, so it must be set before LoadCar
		// runs.
		spawn = transform.FindChild ("carSpawn");

		InitUI ();
		InitColors ();
		LoadCar (CommonScript.i.carSelected);

		// mode is still 0 at this point, so the earlier LoadCar call took neither its garage
		// branch nor its upgrade branch.
		ModeMenu ();

        moneyTable.Show(true);

		audioSource = GetComponent<AudioSource> ();
		// The volume is only ever raised to 1 here. When music is off, the AudioSource keeps
		// whatever volume it already had.
		if (CommonScript.i.music)
			audioSource.volume = 1;

		// A progress of 36 equals 6 stages times 6 enemies, so every career race is done. The
		// popup appears on each load until CloseCareerWin stores the "careerWin" flag.
		if (CommonScript.i.careerProgress == 36 && !CommonScript.i.LoadBool ("careerWin"))
			careerWin.SetActive (true);
	}

	/// <summary>
	/// Sorts the children of careerMap by name. "sprite" is ignored, "clippedSprite" becomes
	/// mapClipped, "selector" becomes the marker and "btns" is skipped. Every other child becomes a
	/// stage point, kept in hierarchy order.
	/// </summary>
	void InitMap ()
	{
		mapPoints = new List<Transform> ();
		enemyButtons = new List<tk2dUIToggleButton> ();

		foreach (Transform t in careerMap.transform)
		{
			if (!t.name.Equals ("sprite") && !t.name.Equals ("clippedSprite"))
			{
				if (t.name.Equals ("selector"))
					mapSelector = t;
				else if (!t.name.Equals ("btns"))
					mapPoints.Add (t);
			}
			if (t.name.Equals ("clippedSprite"))
				mapClipped = t.gameObject.GetComponent<tk2dClippedSprite> ();
		}

		// Every child of avatarsUI except "btns" is taken as an enemy toggle, in hierarchy order.
		foreach (Transform t in avatarsUI.transform)
		{
			if (!t.name.Equals ("btns"))
				enemyButtons.Add (t.gameObject.GetComponent<tk2dUIToggleButton> ());
		}
	}
	/// <summary>
	/// Each panel is switched on, InitMap walks the career hierarchy, and then every panel is put
	/// away through UIElement.Hide. The mode views later bring back only the panels they need with
	/// Show.
	/// </summary>
	void InitUI ()
	{
        menuButtonsUI.gameObject.SetActive(true);
        upgradeButtonsBG.gameObject.SetActive(true);
        upgradeButtonsUI.gameObject.SetActive(true);
        btnBack.gameObject.SetActive(true);
        btnBuy.gameObject.SetActive(true);
        btnUnequip.gameObject.SetActive(true);
        btnSettings.gameObject.SetActive(true);
        infoTableUpgrade.gameObject.SetActive(true);
        moneyTable.gameObject.SetActive(true);
        btnUpgrade.gameObject.SetActive(true);
        btnRace.gameObject.SetActive(true);
        infoTableCar.gameObject.SetActive(true);
        btnNextCar.gameObject.SetActive(true);
        btnPreviousCar.gameObject.SetActive(true);
        avatarsUI.gameObject.SetActive(true);
        avatarsBG.gameObject.SetActive(true);
        careerMap.gameObject.SetActive(true);
        careerInfo.gameObject.SetActive(true);
        quickRaceInfo.gameObject.SetActive(true);
        btnColor.gameObject.SetActive(true);
        tableColor.gameObject.SetActive(true);
        tableSettings.gameObject.SetActive(true);

		InitMap ();

        menuButtonsUI.Hide(false);
        upgradeButtonsBG.Hide(false);
        upgradeButtonsUI.Hide(false);
        btnUnequip.Hide(false);
        btnBuy.Hide(false);
        btnBack.Hide(false);
        btnSettings.Hide(false);
        infoTableUpgrade.Hide(false);
        moneyTable.Hide(false);
        btnUpgrade.Hide(false);
        btnRace.Hide(false);
        infoTableCar.Hide(false);
        btnNextCar.Hide(false);
        btnPreviousCar.Hide(false);
        avatarsUI.Hide(false);
        avatarsBG.Hide(false);
        careerMap.Hide(false);
        careerInfo.Hide(false);
        quickRaceInfo.Hide(false);
        btnColor.Hide(false);
        tableColor.Hide(false);
        tableSettings.Hide(false);

		// Only the upgrade weight bar is inverted. The car info weight bar keeps the normal
		// direction.
		progressUpgradeWeight.Invert ();

		// The stars array is rebuilt with one entry per upgrade button, in the same index order.
		upgradeButtonStars = new tk2dClippedSprite[upgradeButton.Length];
		for (int j=0; j<upgradeButtonStars.Length; j++)
		{
			upgradeButtonStars [j] = upgradeButton [j].transform.FindChild ("ButtonGraphic/starsActive").gameObject.GetComponent<tk2dClippedSprite> ();
		}
	}

	/// <summary>
	/// Lays the swatches out in a grid of 6 columns with a 60-unit step, starting at x 0 and y -62,
	/// one colour group after another. For example, a group of 8 fills x 0 to 300 at y -62, then x
	/// 0 and 60 at y -122. The partial row pushes y to -182, and the group gap takes it to -202,
	/// where the next group begins.
	/// </summary>
	void InitColors ()
	{
		carMaterials = Resources.LoadAll<CarMaterial> ("CarMaterials");
		
		colorItems = new List<ColorItem> ();
		int x = 0;
		int y = -62;
		GameObject obj = new GameObject ();
		Transform parent = colorsScrol.transform.FindChild ("Content");

		int i = 0;
		// Walks ColorType by position, casting each index to the enum to pick the group.
		for (; i< Enum.GetNames(typeof(ColorType)).Length; i++)
		{
			SetMaterialList ((ColorType)i, carMaterials);
			int nrColoumns = 6;
			int scaleStep = 60;
			for (int j = 0; j < materialIndexList.Count; j++)
			{
				colorItems.Add ((Instantiate (colorPrefab.gameObject, Vector3.zero, Quaternion.identity) as GameObject).GetComponent <ColorItem> ());
				colorItems [colorItems.Count - 1].transform.parent = parent;
				colorItems [colorItems.Count - 1].transform.localPosition = new Vector3 (x, y, 0);
				colorItems [colorItems.Count - 1].transform.localScale = Vector3.one * 0.9f;				
				colorItems [colorItems.Count - 1].diffuse = carMaterials [materialIndexList [j]].diffuse;
				colorItems [colorItems.Count - 1].colorName = carMaterials [materialIndexList [j]].name;


				// The swatch fields are filled crosswise. gloss1 with glossValue as alpha goes
				// into the swatch's gloss2, and gloss2 with mattValue as alpha goes into its
				// gloss1. AssignColorToCar reads them back with the same pairing.
				Color _glossColor = carMaterials [materialIndexList [j]].gloss1;
				_glossColor.a = carMaterials [materialIndexList [j]].glossValue;
				colorItems [colorItems.Count - 1].gloss2 = _glossColor;


				_glossColor = carMaterials [materialIndexList [j]].gloss2;
				_glossColor.a = carMaterials [materialIndexList [j]].mattValue;
				colorItems [colorItems.Count - 1].gloss1 = _glossColor;
				colorItems [colorItems.Count - 1].UpdateColors ();

				// A colour counts as unlocked when a bool saved under its name is true. BuyColor
				// writes that flag.
				if (CommonScript.i.LoadBool (colorItems [colorItems.Count - 1].colorName))
				{
					colorItems [colorItems.Count - 1].Locked (false);
				} else
				{
					colorItems [colorItems.Count - 1].Locked (true);
					// Locked colours are priced by group: group 0 costs 500, group 2 costs 5000,
					// and every other group costs 15000.
					if (i == 0)
						colorItems [colorItems.Count - 1].SetPrice (500);
					else if (i == 2)
						colorItems [colorItems.Count - 1].SetPrice (5000);
					else
						colorItems [colorItems.Count - 1].SetPrice (15000);
				}
                

				// After every sixth item (j % 6 == 5) the layout returns to x 0 and moves down one
				// row.
				if (j % nrColoumns == nrColoumns - 1)
				{
					x = 0;
					y -= scaleStep;
				} else
				{
					x += scaleStep;
				}
			}

			// A group ending in a partial row still moves y down one row, so the next group starts
			// on a fresh line.
			if (x != 0)
			{
				x = 0;
				y -= scaleStep;
			}

			// Adds a 20-unit gap between colour groups.
			y -= 20;
		}
		// Removes the trailing 20-unit gap from the scroll length. A single group of 8 ends at y
		// -202, giving a length of 182.
		colorsScrol.ContentLength = Mathf.Abs (y) - 20;
	}

	/// <summary>
	/// Keeps only the materials of the given type and records the HSV hue and value of each diffuse
	/// colour. It then bubble-sorts them by ascending hue, and within equal hue by descending
	/// value. For example, hues 0.5 and 0.1 swap to 0.1 then 0.5, and equal hues with values 0.3
	/// then 0.8 swap so that 0.8 comes first.
	/// </summary>
	void SetMaterialList (ColorType colorType, CarMaterial[] carMaterial)
	{
		materialIndexList = new List<int> ();
		materialHueList = new List<float> ();
		materialValueList = new List<float> ();

		materialIndexList.Clear ();
		materialHueList.Clear ();
		materialValueList.Clear ();

		for (int i = 0; i < carMaterial.Length; i++)
		{
			if (carMaterial [i].colorType == colorType)
			{
				materialIndexList.Add (i);
				
				float mHue;
				float mSaturation;
				float mValue;
				Color.RGBToHSV (carMaterial [i].diffuse, out mHue, out mSaturation, out mValue);

				materialHueList.Add (mHue);

				materialValueList.Add (mValue);
			}
		}

		// Passes repeat until one whole pass makes no swap.
		bool allSorted = false;
		while (!allSorted)
		{
			allSorted = true;
			for (int j = 0; j < materialIndexList.Count - 1; j++)
			{
				if (materialHueList [j] > materialHueList [j + 1])
				{
					allSorted = false;

					float tempHue = materialHueList [j];
					materialHueList [j] = materialHueList [j + 1];
					materialHueList [j + 1] = tempHue;

					float tempValue = materialValueList [j];
					materialValueList [j] = materialValueList [j + 1];
					materialValueList [j + 1] = tempValue;

					int tempIndex = materialIndexList [j];
					materialIndexList [j] = materialIndexList [j + 1];
					materialIndexList [j + 1] = tempIndex;
				} 

				// This test runs after the hue test on the same pair, so it sees the positions the
				// hue swap may already have changed.
				if (materialHueList [j] == materialHueList [j + 1] && materialValueList [j] < materialValueList [j + 1])
				{
					allSorted = false;

					float tempHue = materialHueList [j];
					materialHueList [j] = materialHueList [j + 1];
					materialHueList [j + 1] = tempHue;
					
					float tempValue = materialValueList [j];
					materialValueList [j] = materialValueList [j + 1];
					materialValueList [j + 1] = tempValue;
					
					int tempIndex = materialIndexList [j];
					materialIndexList [j] = materialIndexList [j + 1];
					materialIndexList [j + 1] = tempIndex;
				}
			}
		}
	}

	/// <summary>
	/// Removes the displayed car together with the menu.
	/// </summary>
	void OnDisable ()
	{
		Destroy (car.gameObject);
	}
    
	void Update ()
	{
		// The cash text is refreshed every frame, so any purchase or reward shows up at once.
		txtCash.text = CommonScript.i.cash + "$";

		UpdateInput();
	}

	void UpdateInput ()
	{
		// Escape acts as Back and the arrow keys cycle cars in any view. The U key shows the
		// upgrade panels without changing mode, so Back and BuyClick keep acting on the previous
		// mode.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Back ();
		}

		if (Input.GetKeyDown(KeyCode.LeftArrow))
		{			
			PreviousCar ();
		}
		
		if (Input.GetKeyDown(KeyCode.RightArrow))
		{
			NextCar ();
		}

		if (Input.GetKeyDown (KeyCode.U))
		{
            menuButtonsUI.Hide(true);
            upgradeButtonsUI.Hide(false);
            upgradeButtonsUI.Show(true);
            upgradeButtonsBG.Hide(false);
            upgradeButtonsBG.Show(true);
        }
	}

	//MENU FUNCTIONS
	public void CareerClicked ()
	{
		ModeCareer (true);
		CommonScript.i.playSound (CommonScript.i.clipBtnClick, 1f);
	}

	public void GarageClicked ()
	{
		ModeGarage (true);
		CommonScript.i.playSound (CommonScript.i.clipBtnClick, 1f);
	}

	public void UpgradeClicked ()
	{
		// Passing false keeps the back button that the garage already shows, since
		// HideGarage(false) leaves it visible.
		ModeUpgrade (false);
		CommonScript.i.playSound (CommonScript.i.clipBtnClick, 1f);
	}

	public void QuickRaceClicked ()
	{
		ModeQuickRace (true);
		CommonScript.i.playSound (CommonScript.i.clipBtnClick, 1f);
	}

	public void SettingsClicked ()
	{
		ModeSettings (true);
		CommonScript.i.playSound (CommonScript.i.clipBtnClick, 1f);
	}

	// GARAGE FUNCTIONS
	public void LoadCar (int id)
	{
		// Replaces the displayed car. The new instance is placed at the spawn point, moved 8 units
		// down along its own axes and scaled to 85 percent. The chassis child "chasis/racer" is
		// switched off.
		Destroy (car);
		car = Instantiate (CommonScript.i.cars [id], Vector3.zero, Quaternion.identity) as GameObject;
		car.transform.position = spawn.position;
		car.transform.Translate (0f, -8f, 0f);
		car.transform.localScale = car.transform.localScale * 0.85f;
        
		car.transform.FindChild ("chasis/racer").gameObject.SetActive (false);

		carScript = car.GetComponent<Engine> ();        
		// The colour is read from CommonScript.i.carSelected rather than from id. Every caller in
		// this class passes that same index.
		carScript.SetColor (CommonScript.i.carItem [CommonScript.i.carSelected].color);
        SelectColor(CommonScript.i.carItem[CommonScript.i.carSelected].color);

        if (mode == MODE_GARAGE)
		{
			SetCarInfo ();
		}else
		if (mode == MODE_UPGRADE)
		{
			SetUpgradeInfo ();
		}
        
        // The upgrade stars are refreshed in every mode, not only in the upgrade view.
        UpdateUpgradeLevels();

		// The lock overlay follows ownership in every mode, but the upgrade and buy buttons are
		// only switched while the garage is open.
		if (CommonScript.i.carItem [CommonScript.i.carSelected].owned)
		{
			objLock.gameObject.SetActive (false);
			if (mode == MODE_GARAGE)
			{
				btnUpgrade.Show (false);
                btnBuy.Hide(false);
			}
		} else
		{
			objLock.gameObject.SetActive (true);
			// Takes the localised "PRICE" text, lowercases it, title-cases it with the current
			// culture, then appends the car's price and "$".
			txtCarPrice.text = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase (LocalizationManager.i.GetText ("PRICE").ToLower ()) + " : " + CommonScript.i.carPrices [CommonScript.i.carSelected] + "$";
			if (mode == MODE_GARAGE)
			{
				btnUpgrade.Hide (false);
				btnBuy.gameObject.SetActive(true);
                btnBuy.Show(false);
			}
		}

		// Writes the selection straight to PlayerPrefs under the key "carSelected".
		PlayerPrefs.SetInt ("carSelected", id);
	}

	/// <summary>
	/// Fills the bars using fixed ranges: power 0 to 500, grip 0 to 10000 and weight 500 to 3000.
	/// The same value is passed twice, so no change is shown. Each record prints as dashes when
	/// negative, and otherwise as RoundTo3D plus "s".
	/// </summary>
	void SetCarInfo ()
	{
		CarItem car = CommonScript.i.carItem [CommonScript.i.carSelected];
		progressCarPower.SetValues (0f, 500f, GetHP (), GetHP ());
		progressCarGrip.SetValues (0f, 10000f, GetGrip (), GetGrip ());
		progressCarWeight.SetValues (500f, 3000f, GetWeight (), GetWeight ());

		if (car.record1 < 0)
			recordValue1.text = "------";
		else
			recordValue1.text = CommonScript.i.RoundTo3D (car.record1) + "s";

		if (car.record2 < 0)
			recordValue2.text = "------";
		else
			recordValue2.text = CommonScript.i.RoundTo3D (car.record2) + "s";     

		if (car.record3 < 0)
			recordValue3.text = "------";
		else
			recordValue3.text = CommonScript.i.RoundTo3D (car.record3) + "s";     

	}

	/// <summary>
	/// UpdateUpgradeValues must run first to fill the delta fields. Each bar then goes from the
	/// current stat to the stat plus its delta, so with HP 200 and an engine delta of 15 the power
	/// bar shows 200 to 215.
	/// </summary>
	void SetUpgradeInfo ()
	{
		UpdateUpgradeValues ();

		progressUpgradePower.SetValues (0f, 500f, GetHP (), GetHP () + upgradeValuePower);
		progressUpgradeGrip.SetValues (0f, 10000f, GetGrip (), GetGrip () + upgradeValueGrip);
		progressUpgradeWeight.SetValues (500f, 3000f, GetWeight (), GetWeight () + upgradeValueWeight);

		UpdateUpgradePrice ();
	}

	/// <summary>
	/// Wraps from the last car to index 0. Outside the garage it keeps stepping, through recursion,
	/// until it reaches an owned car. Inside the garage every car is shown so it can be bought.
	/// </summary>
	void NextCar ()
	{
		if (CommonScript.i.carSelected < CommonScript.i.cars.Length - 1)
		{
			CommonScript.i.carSelected++;
		} else
		{
			CommonScript.i.carSelected = 0;
		}
		if (CommonScript.i.carItem [CommonScript.i.carSelected].owned || mode == MODE_GARAGE)
		{
			LoadCar (CommonScript.i.carSelected);
			CommonScript.i.playSound (CommonScript.i.clipBtnClick, 1f);
		} else
		{
			NextCar ();
		}
	}

	/// <summary>
	/// Mirrors NextCar. It wraps from index 0 to the last car and, outside the garage, skips cars
	/// that are not owned.
	/// </summary>
	void PreviousCar ()
	{
		if (CommonScript.i.carSelected > 0)
		{
			CommonScript.i.carSelected--;
		} else
		{
			CommonScript.i.carSelected = CommonScript.i.cars.Length - 1;
		}
		if (CommonScript.i.carItem [CommonScript.i.carSelected].owned || mode == MODE_GARAGE)
		{
			LoadCar (CommonScript.i.carSelected);
			CommonScript.i.playSound (CommonScript.i.clipBtnClick, 1f);
		} else
		{
			PreviousCar ();
		}
	}

	/// <summary>
	/// UpdateUpgradeValues reads upgradeType. BuyUpgrade and UpdateUpgradePrice read
	/// upgradeSelected, which only ActivateUpgradeButton sets.
	/// </summary>
	UpgradeType upgradeType = UpgradeType.ENGINE;
	UpgradeType upgradeSelected = UpgradeType.ENGINE;

	/// <summary>
	/// Each of the five upgrade handlers sets upgradeType before ActivateUpgradeButton, so the
	/// panel refresh inside that call already uses the new type. Each then shows the title-cased
	/// localised description for that type.
	/// </summary>
	public void EngineClicked ()
	{
		upgradeType = UpgradeType.ENGINE;
		ActivateUpgradeButton (upgradeType);
		txtUpgradeDesc.text = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase (LocalizationManager.i.GetText ("ENGINE_INFO").ToLower ());
		CommonScript.i.playSound (CommonScript.i.clipBtnClick, 1f);
	}

	public void TransmissionClicked ()
	{
		upgradeType = UpgradeType.GEARBOX;
		ActivateUpgradeButton (upgradeType);
		txtUpgradeDesc.text = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase (LocalizationManager.i.GetText ("GEARBOX_INFO").ToLower ());
		CommonScript.i.playSound (CommonScript.i.clipBtnClick, 1f);
	}

	public void NitroClicked ()
	{
		upgradeType = UpgradeType.NITRO;
		ActivateUpgradeButton (upgradeType);
		txtUpgradeDesc.text = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase (LocalizationManager.i.GetText ("NITRO_INFO").ToLower ());
		CommonScript.i.playSound (CommonScript.i.clipBtnClick, 1f);
	}

	public void TyresClicked ()
	{
		upgradeType = UpgradeType.TYRES;
		ActivateUpgradeButton (upgradeType);
		txtUpgradeDesc.text = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase (LocalizationManager.i.GetText ("TYRES_INFO").ToLower ());
		CommonScript.i.playSound (CommonScript.i.clipBtnClick, 1f);
	}

	public void WeightClicked ()
	{
		upgradeType = UpgradeType.WEIGHT;
		ActivateUpgradeButton (upgradeType);
		txtUpgradeDesc.text = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase (LocalizationManager.i.GetText ("WEIGHT_INFO").ToLower ());
		CommonScript.i.playSound (CommonScript.i.clipBtnClick, 1f);
	}

	/// <summary>
	/// Turns every button off, then turns on the one whose fixed index matches the type. It records
	/// the type and refreshes the bars and price.
	/// </summary>
	void ActivateUpgradeButton (UpgradeType _upgradeType)
	{
		for (int j=0; j<upgradeButton.Length; j++)
			upgradeButton [j].SetOn (false);
		if (_upgradeType == UpgradeType.ENGINE)
		{
			upgradeButton [0].SetOn (true);
		} else if (_upgradeType == UpgradeType.GEARBOX)
		{
			upgradeButton [1].SetOn (true);
		} else if (_upgradeType == UpgradeType.NITRO)
		{
			upgradeButton [2].SetOn (true);
		} else if (_upgradeType == UpgradeType.TYRES)
		{
			upgradeButton [3].SetOn (true);
		} else if (_upgradeType == UpgradeType.WEIGHT)
		{
			upgradeButton [4].SetOn (true);
		}
		upgradeSelected = _upgradeType;
		SetUpgradeInfo ();
	}

	// MODES
	void ModeMenu ()
	{
		// Leaving the garage with an unowned car on display restores and reloads the car
		// remembered in lastSelected.
		mode = MODE_MENU;
		if (!CommonScript.i.carItem [CommonScript.i.carSelected].owned)
		{
			CommonScript.i.carSelected = lastSelected;
			LoadCar (lastSelected);
		}
		menuButtonsUI.Show (true);
		btnSettings.Show (true);
	}

	void ModeGarage (bool showBack)
	{
		mode = MODE_GARAGE;
		// Remembers the car shown on entry, so the menu can return to it.
		lastSelected = CommonScript.i.carSelected;
		SetCarInfo ();
		HideMenu ();
		ShowGarage (showBack);
	}

	void ModeSettings (bool showBack)
	{
		mode = MODE_SETTINGS;
		HideMenu ();
		ShowSettings (showBack);
	}

	void ModeCareer (bool showBack)
	{
		mode = MODE_CAREER;
		// When progress is 36 or more, the last race (stage 5, enemy 5) is selected. Otherwise
		// progress 14 gives stage 14 / 6 = 2 and enemy 14 % 6 = 2.
		if (CommonScript.i.careerProgress >= 36)
		{
			CommonScript.i.careerStageSelected = 5;
			CommonScript.i.careerEnemySelected = 5;
		} else
		{
			CommonScript.i.careerStageSelected = CommonScript.i.careerProgress / 6;
			CommonScript.i.careerEnemySelected = CommonScript.i.careerProgress % 6;
		}

		// SelectStage recomputes the enemy in the same way and already calls SetEnemyButtons.
		SelectStage (CommonScript.i.careerStageSelected);

		SetEnemyButtons ();
		HideMenu ();
		ShowCareer (showBack);
	}


	void SetEnemyButtons ()
	{
		// A race is indexed as stage * 6 + enemy, so stage 2 with enemy 3 is race 15. The full
		// prize is shown only when that index equals careerProgress, which is the next race to
		// beat. Any other race shows the repeat prize.
		txtEnemyName.text = CommonScript.i.enemyName [CommonScript.i.careerStageSelected, CommonScript.i.careerEnemySelected];
		txtRaceLength.text = CommonScript.i.racesLength [CommonScript.i.careerStageSelected * 6 + CommonScript.i.careerEnemySelected] == RaceLength.MILE_1_4 ? LocalizationManager.i.GetText ("MILE_1_4") : LocalizationManager.i.GetText ("MILE_1_2");
		if (CommonScript.i.careerStageSelected * 6 + CommonScript.i.careerEnemySelected == CommonScript.i.careerProgress)
			txtPrizeMoney.text = CommonScript.i.racePrize [CommonScript.i.careerStageSelected * 6 + CommonScript.i.careerEnemySelected] + "$";
		else
			txtPrizeMoney.text = CommonScript.i.racePrizeRepeat [CommonScript.i.careerStageSelected * 6 + CommonScript.i.careerEnemySelected] + "$";
            
		// Reveals one sixth of the map per stage before the selected one. Stage 3 clips the
		// overlay to a width of 0.5, and stage 0 shows none of it.
		float step = 1f / 6f;
		mapClipped.ClipRect = new Rect (0, 0, step * CommonScript.i.careerStageSelected, 1f);
		mapClipped.gameObject.SetActive (true);

		for (int i = 0; i < enemyButtons.Count; i++)
		{
			// Each avatar uses the sprite "char {stage+1}_{slot+1}", so stage 1, slot 0 gives
			// "char 2_1".
			tk2dSprite enemyAvatar = enemyButtons [i].transform.FindChild ("ButtonGraphic/starsUnactive (1)").gameObject.GetComponent<tk2dSprite> ();
			enemyAvatar.SetSprite ("char " + (CommonScript.i.careerStageSelected + 1) + "_" + (i + 1));

			// Enemies whose race index is beyond careerProgress are tinted black at 0.75 alpha.
			// Every toggle is cleared, and then only the selected enemy is switched on.
			if (CommonScript.i.careerProgress < CommonScript.i.careerStageSelected * 6 + i)
			{
				enemyButtons [i].IsOn = false;				
				Color temp = Color.black;
				temp.a = 0.75f;
				enemyAvatar.color = temp;
			} else
			{
				enemyButtons [i].IsOn = false;
				enemyAvatar.color = Color.white;
			}
			if (CommonScript.i.careerEnemySelected == i)
				enemyButtons [i].IsOn = true;
		}
	}

	void ModeQuickRace (bool showBack)
	{
		mode = MODE_QUICK_RACE;
		HideMenu ();
		ShowQuickRace (showBack);
	}
	
	/// <summary>
	/// Always opens with the engine upgrade highlighted. Garage panels are hidden without hiding
	/// the back and arrow buttons, so cars can still be cycled from this view.
	/// </summary>
	void ModeUpgrade (bool showBack)
	{
		mode = MODE_UPGRADE;
		ActivateUpgradeButton (UpgradeType.ENGINE);

		HideGarage (false);
		ShowUpgrade (showBack);
		txtUpgradeDesc.text = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase (LocalizationManager.i.GetText ("ENGINE_INFO").ToLower ());
	}

	/// <summary>
	/// With showBack true, HideUpgrade first hides the back button and ShowColor then shows it
	/// again.
	/// </summary>
	void ModeColor (bool showBack)
	{
        Debug.Log("MODE_COLOR");
        mode = MODE_COLOR;

		HideUpgrade (showBack);
		ShowColor (showBack);
	}

	//SHOW FUNCTIONS
	void ShowUpgrade (bool showBack)
	{
		if (showBack)
            btnBack.Show(true);
        upgradeButtonsUI.Show(true);
        upgradeButtonsBG.Show(true);
        btnBuy.Show(true);
        btnColor.Show(true);
        infoTableUpgrade.Show(true);
    }
 
	void ShowColor (bool showBack)
	{
        if (showBack)
            btnBack.Show(true);
        btnBuy.Show(true);
        tableColor.Show(true);
    }

	/// <summary>
	/// The back and arrow buttons only appear when showBack is true. When Back returns here from
	/// the upgrade view with false, those buttons are still visible from before.
	/// </summary>
	void ShowGarage (bool showBack)
	{
        if (showBack)
        {
            btnBack.Show(true);
            btnNextCar.Show(true);
            btnPreviousCar.Show(true);
        }
        btnUpgrade.Show(true);
        infoTableCar.Show(true);
    }

	void ShowSettings (bool showBack)
	{
        if (showBack)
            btnBack.Show(true);
        tableSettings.Show(true);
    }

	void ShowCareer (bool showBack)
	{
		if (showBack)
            btnBack.Show(true);
        avatarsUI.Show(true);
        avatarsBG.Show(true);
        careerMap.Show(true);
        careerInfo.Show(true);
        btnRace.Show(true);
    }

	void ShowQuickRace (bool showBack)
	{
		if (showBack)
            btnBack.Show(true);
        quickRaceInfo.Show(true);
        btnRace.Show(true);
    }

	void HideMenu ()
	{
        menuButtonsUI.Hide(true);
        btnSettings.Hide(true);
	}

	/// <summary>
	/// ModeUpgrade passes false, which leaves the back and arrow buttons visible.
	/// </summary>
	void HideGarage (bool hideBack)
	{
		if (hideBack)
		{
            btnBack.Hide(true);
            btnNextCar.Hide(true);
            btnPreviousCar.Hide(true);
        }
        btnUpgrade.Hide(true);
        btnBuy.Hide(true);
        infoTableCar.Hide(true);
    }

	void HideUpgrade (bool hideBack)
	{
        upgradeButtonsUI.Hide(true);
        upgradeButtonsBG.Hide(true);
        if (hideBack)
            btnBack.Hide(true);
        btnBuy.Hide(true);
        btnColor.Hide(true);
        infoTableUpgrade.Hide(true);
    }
	
	void HideColor (bool hideBack)
	{
        if (hideBack)
            btnBack.Hide(true);
        tableColor.Hide(true);
        btnColor.Hide(true);
		// Leaving the colour view re-applies the car's saved colour and selects it again, dropping
		// any colour previewed but not bought.
		carScript.SetColor (CommonScript.i.carItem [CommonScript.i.carSelected].color);
		SelectColor (CommonScript.i.carItem [CommonScript.i.carSelected].color);
	}

	void HideSettings (bool hideBack)
	{
        if (hideBack)
            btnBack.Hide(true);
        tableSettings.Hide(true);
    }

	void HideCareer (bool hideBack)
	{
        avatarsUI.Hide(true);
        avatarsBG.Hide(true);
        careerInfo.Hide(true);
        careerMap.Hide(true);
        btnRace.Hide(true);
		if (hideBack)
            btnBack.Hide(true);
    }

	void HideQuickRace (bool hideBack)
	{
        quickRaceInfo.Hide(true);
        btnRace.Hide(true);
		if (hideBack)
            btnBack.Hide(true);
	}

	/// <summary>
	/// Moves one level up. The menu quits the application. The garage, career, quick race and
	/// settings return to the menu, the upgrade view returns to the garage, and the colour view
	/// returns to the upgrade view.
	/// </summary>
	void Back ()
	{
		if (mode == MODE_MENU)
		{
			Application.Quit ();
		} else if (mode == MODE_GARAGE)
		{
			HideGarage (true);
			ModeMenu ();
		} else if (mode == MODE_UPGRADE)
		{
			// The back button stays visible because the garage is reopened with showBack false.
			HideUpgrade (false);
			ModeGarage (false);
		} else if (mode == MODE_CAREER)
		{
			HideCareer (true);
			ModeMenu ();
		} else if (mode == MODE_QUICK_RACE)
		{
			HideQuickRace (true);
			ModeMenu ();
		} else if (mode == MODE_COLOR)
		{
			HideColor (true);
			// Reopening the upgrade view resets the highlighted upgrade to the engine.
			ModeUpgrade (true);
		} else if (mode == MODE_SETTINGS)
		{
			HideSettings (true);
			ModeMenu ();
		}

		CommonScript.i.playSound (CommonScript.i.clipBtnClick, 1f);
	}

	//CAREER OR QUICK RACE
	public void Race ()
	{
		// A career race takes its length from the racesLength entry at stage * 6 + enemy. A quick
		// race keeps the raceLength already set, which Awake defaults to a quarter mile. StartGame
		// runs whatever the mode.
		if (mode == MODE_CAREER)
		{
			CommonScript.i.career = true;
			HideCareer (true);
			moneyTable.Hide (true);
			CommonScript.i.raceLength = CommonScript.i.racesLength [CommonScript.i.careerStageSelected * 6 + CommonScript.i.careerEnemySelected];
		} else if (mode == MODE_QUICK_RACE)
		{
			CommonScript.i.career = false;
			HideQuickRace (true);
			moneyTable.Hide (true);
		}
		CommonScript.i.StartGame ();
		CommonScript.i.playSound (CommonScript.i.clipStartGame, 1f);
	}

	/// <summary>
	/// Clips each star strip to 0.2 of its height per purchased level. Level 3 shows 0.6 of the
	/// strip, and level 5 shows all of it.
	/// </summary>
	void UpdateUpgradeLevels ()
	{
		CarItem car = CommonScript.i.carItem [CommonScript.i.carSelected];
		upgradeButtonStars [0].ClipRect = new Rect (0, 0, 1f, 0.2f * car.engineUpgrade);
		upgradeButtonStars [1].ClipRect = new Rect (0, 0, 1f, 0.2f * car.gearboxUpgrade);
		upgradeButtonStars [2].ClipRect = new Rect (0, 0, 1f, 0.2f * car.nitroUpgrade);
		upgradeButtonStars [3].ClipRect = new Rect (0, 0, 1f, 0.2f * car.tyresUpgrade);
		upgradeButtonStars [4].ClipRect = new Rect (0, 0, 1f, 0.2f * car.weightUpgrade);
        
        
		UpdateUpgradeValues ();
	}

	/// <summary>
	/// Computes the gain of the next level from the table entry at the equipped count. An equipped
	/// count of 5 means the maximum, so the texts are cleared and the deltas stay 0. The text is
	/// scaled for display only: the engine value is multiplied by 10, the gearbox by 3 and nitro by
	/// 5, while upgradeValuePower keeps the raw value. An engine value of 1.5 therefore shows "+15"
	/// but adds 1.5 to the bar.
	/// </summary>
	void UpdateUpgradeValues ()
	{
		CarItem car = CommonScript.i.carItem [CommonScript.i.carSelected];
		upgradeValuePower = 0;
		upgradeValueGrip = 0;
		upgradeValueWeight = 0;

		if (upgradeType == UpgradeType.ENGINE)
		{
			if (car.engineUpgradeEquipped == 5)
			{
				upgradeValue1.text = string.Empty;				
				upgradeValue2.text = string.Empty;				
				upgradeValue3.text = string.Empty;
			} else
			{
				upgradeValuePower = (carScript.engineUpgrades [car.engineUpgradeEquipped].value);
				upgradeValue1.color = positiveUpgradeColor;
				upgradeValue1.text = "+" + (carScript.engineUpgrades [car.engineUpgradeEquipped].value * 10f);				
				upgradeValue2.text = string.Empty;
				upgradeValue3.text = string.Empty;
			}
		} else if (upgradeType == UpgradeType.GEARBOX)
		{
			if (car.gearboxUpgradeEquipped == 5)
			{
				upgradeValue1.text = string.Empty;
				upgradeValue2.text = string.Empty;
				upgradeValue3.text = string.Empty;
			} else
			{
				upgradeValuePower = (carScript.gearboxUpgrades [car.gearboxUpgradeEquipped].value);
				upgradeValue1.color = positiveUpgradeColor;
				upgradeValue1.text = "  +" + (carScript.gearboxUpgrades [car.gearboxUpgradeEquipped].value * 3f);
				upgradeValue2.text = string.Empty;
				upgradeValue3.text = string.Empty;
			}
		} else if (upgradeType == UpgradeType.NITRO)
		{
			if (car.nitroUpgradeEquipped == 5)
			{
				upgradeValue1.text = string.Empty;
				upgradeValue2.text = string.Empty;
				upgradeValue3.text = string.Empty;
			} else
			{
				upgradeValuePower = (carScript.nitroUpgrades [car.nitroUpgradeEquipped].value);
				upgradeValue1.color = positiveUpgradeColor;
				upgradeValue1.text = "+" + (carScript.nitroUpgrades [car.nitroUpgradeEquipped].value * 5f);
				upgradeValue2.text = string.Empty;
				upgradeValue3.text = string.Empty;
			}
		} else if (upgradeType == UpgradeType.TYRES)
		{
			if (car.tyresUpgradeEquipped == 5)
			{
				upgradeValue1.text = string.Empty;
				upgradeValue2.text = string.Empty;
				upgradeValue3.text = string.Empty;
			} else
			{
				// The tyre gain is multiplied by gripMultiple both in the delta and in the text,
				// matching how GetGrip sums equipped tyre upgrades.
				upgradeValueGrip = (carScript.tyresUpgrades [car.tyresUpgradeEquipped].value * gripMultiple);
				upgradeValue2.color = positiveUpgradeColor;
				upgradeValue1.text = string.Empty;
				upgradeValue2.text = "+" + (carScript.tyresUpgrades [car.tyresUpgradeEquipped].value * gripMultiple);
				upgradeValue3.text = string.Empty;
			}
		} else if (upgradeType == UpgradeType.WEIGHT)
		{
			if (car.weightUpgradeEquipped == 5)
			{
				upgradeValue1.text = string.Empty;
				upgradeValue2.text = string.Empty;
				upgradeValue3.text = string.Empty;
			} else
			{
				// A weight upgrade lowers both grip and weight by value times 2. The grip change
				// is drawn in the negative colour and the weight change in the positive one.
				upgradeValueGrip = -(carScript.weightUpgrades [car.weightUpgradeEquipped].value * gripMultiple);
				upgradeValueWeight = -(carScript.weightUpgrades [car.weightUpgradeEquipped].value * weightMultiple);
				upgradeValue2.color = negativeUpgradeColor;
				upgradeValue3.color = positiveUpgradeColor;
				upgradeValue1.text = string.Empty;
				upgradeValue2.text = "-" + (carScript.weightUpgrades [car.weightUpgradeEquipped].value * gripMultiple);
				upgradeValue3.text = "-" + (carScript.weightUpgrades [car.weightUpgradeEquipped].value * weightMultiple);
			}
		}
	}

	public void ColorClicked ()
	{
		ModeColor (true);
		CommonScript.i.playSound (CommonScript.i.clipShake, 1f);
	}

	/// <summary>
	/// Buy acts according to the open view. In any other mode it does nothing.
	/// </summary>
	public void BuyClick ()
	{
		if (mode == MODE_GARAGE)
			BuyCar ();
		else if (mode == MODE_UPGRADE)
			BuyUpgrade ();
		else if (mode == MODE_COLOR)
			BuyColor ();
	}

	int colorSelected;

	/// <summary>
	/// Highlights the swatch with this name and previews it on the car. An owned colour becomes the
	/// car's colour and is saved at once. An unowned one shows the buy button and stays a preview
	/// until bought, because HideColor reapplies the saved colour.
	/// </summary>
	public void SetColor (string colorName)
	{
		for (int i=0; i<colorItems.Count; i++)
		{
			if (colorItems [i].colorName.Equals (colorName))
			{
				colorSelected = i;

				colorItems [colorSelected].Select (true);
				AssignColorToCar (colorSelected);
				if (colorItems [colorSelected].owned)
				{                    
					btnBuy.gameObject.SetActive (false);
					CommonScript.i.carItem [CommonScript.i.carSelected].color = colorItems [i].colorName;
					CommonScript.i.SaveCar (CommonScript.i.carSelected);
				} else
				{                    
					btnBuy.gameObject.SetActive (true);
				}
				CommonScript.i.playSound (CommonScript.i.clipSpray, 0.2f);
			} else
			{
				colorItems [i].Select (false);
			}
		}
	}

	/// <summary>
	/// Only moves the highlight and colorSelected. It neither changes the car nor saves anything.
	/// </summary>
	void SelectColor (string colorName)
	{
		for (int i = 0; i < colorItems.Count; i++)
		{
			if (colorItems[i].colorName.Equals(colorName))
			{
				colorSelected = i;
				colorItems [i].Select (true);
			} else
			{
				colorItems [i].Select (false);
			}
		}
		
	}

	/// <summary>
	/// Maps the swatch onto the Engine. gloss2 and its alpha become glossColor and shinese, gloss1
	/// and its alpha become glossColor2 and matt, and the car then redraws its colours.
	/// </summary>
	void AssignColorToCar (int id)
	{
		carScript.baseColor = colorItems [id].diffuse;		
		carScript.glossColor = colorItems [id].gloss2;
		carScript.shinese = colorItems [id].gloss2.a;
		carScript.glossColor2 = colorItems [id].gloss1;
		carScript.matt = colorItems [id].gloss1.a;
		carScript.UpdateCarColors ();
	}

	/// <summary>
	/// Deducts the price, marks the car owned and saves. It then reloads the car so the lock
	/// overlay and buttons update.
	/// </summary>
	void BuyCar ()
	{
		if (!CommonScript.i.carItem [CommonScript.i.carSelected].owned)
		{
			if (CommonScript.i.cash >= CommonScript.i.carPrices [CommonScript.i.carSelected])
			{
				CommonScript.i.cash -= CommonScript.i.carPrices [CommonScript.i.carSelected];
				CommonScript.i.carItem [CommonScript.i.carSelected].owned = true;
				CommonScript.i.SaveGame ();
				LoadCar (CommonScript.i.carSelected);
				CommonScript.i.playSound (CommonScript.i.clipBuyCar, 1f);
			} else
			{
				ShowNotEnoughMoney ();
			}
		}
	}

	void BuyColor ()
	{
        
		// Payment is taken for the selected colour (colorSelected) only while it is still locked.
		if (!colorItems [colorSelected].owned && CommonScript.i.cash >= colorItems [colorSelected].price)
		{
			// Unlocks the swatch, persists its flag under the colour name, makes it the car's
			// colour and saves the game.
			CommonScript.i.cash -= colorItems [colorSelected].price;
			colorItems [colorSelected].Locked (false);
			CommonScript.i.SaveBool (colorItems [colorSelected].colorName, true);
			btnBuy.gameObject.SetActive (false);
			CommonScript.i.carItem [CommonScript.i.carSelected].color = colorItems[colorSelected].colorName;
			CommonScript.i.SaveGame ();
			CommonScript.i.playSound (CommonScript.i.clipShake, 1f);
		} else if (!colorItems [colorSelected].owned)
		{
			ShowNotEnoughMoney ();
		}
	}

	/// <summary>
	/// The next level's price sits at the index equal to the current level. The level is raised and
	/// equipped, and the same entry, now at level - 1, is charged. At level 2, price[2] is checked,
	/// the level becomes 3 and price[2] is deducted. At level 5 nothing is bought, but the panel is
	/// refreshed and the game saved anyway.
	/// </summary>
	void BuyUpgrade ()
	{
		CarItem car = CommonScript.i.carItem [CommonScript.i.carSelected];
		if (upgradeSelected == UpgradeType.ENGINE)
		{
			if (car.engineUpgrade < 5)
			{
				if (CommonScript.i.cash >= carScript.engineUpgrades [car.engineUpgrade].price)
				{
					car.engineUpgrade++;
					car.engineUpgradeEquipped = car.engineUpgrade;
					CommonScript.i.cash -= carScript.engineUpgrades [car.engineUpgrade - 1].price;
					CommonScript.i.playSound (CommonScript.i.clipUpgrade, 1f);
				} else
				{
					ShowNotEnoughMoney ();
				}
			}
		} else if (upgradeSelected == UpgradeType.GEARBOX)
		{
			if (car.gearboxUpgrade < 5)
			{
				if (CommonScript.i.cash >= carScript.gearboxUpgrades [car.gearboxUpgrade].price)
				{
					car.gearboxUpgrade++;
					car.gearboxUpgradeEquipped = car.gearboxUpgrade;
					CommonScript.i.cash -= carScript.gearboxUpgrades [car.gearboxUpgrade - 1].price;
					CommonScript.i.playSound (CommonScript.i.clipUpgrade, 1f);
				} else
				{
					ShowNotEnoughMoney ();
				}
			}
		} else if (upgradeSelected == UpgradeType.NITRO)
		{
			if (car.nitroUpgrade < 5)
			{
				if (CommonScript.i.cash >= carScript.nitroUpgrades [car.nitroUpgrade].price)
				{
					car.nitroUpgrade++;
					car.nitroUpgradeEquipped = car.nitroUpgrade;
					CommonScript.i.cash -= carScript.nitroUpgrades [car.nitroUpgrade - 1].price;
					CommonScript.i.playSound (CommonScript.i.clipUpgrade, 1f);
				} else
				{
					ShowNotEnoughMoney ();
				}
			}
		} else if (upgradeSelected == UpgradeType.TYRES)
		{
			if (car.tyresUpgrade < 5)
			{
				if (CommonScript.i.cash >= carScript.tyresUpgrades [car.tyresUpgrade].price)
				{
					car.tyresUpgrade++;
					car.tyresUpgradeEquipped = car.tyresUpgrade;
					CommonScript.i.cash -= carScript.tyresUpgrades [car.tyresUpgrade - 1].price;
					CommonScript.i.playSound (CommonScript.i.clipUpgrade, 1f);
				} else
				{
					ShowNotEnoughMoney ();
				}
			}
		} else if (upgradeSelected == UpgradeType.WEIGHT)
		{
			if (car.weightUpgrade < 5)
			{
				if (CommonScript.i.cash >= carScript.weightUpgrades [car.weightUpgrade].price)
				{
					car.weightUpgrade++;
					car.weightUpgradeEquipped = car.weightUpgrade;
					CommonScript.i.cash -= carScript.weightUpgrades [car.weightUpgrade - 1].price;					
					CommonScript.i.playSound (CommonScript.i.clipUpgrade, 1f);
				} else
				{
					ShowNotEnoughMoney ();
				}
			}
		}

		SetUpgradeInfo ();
		UpdateUpgradeLevels ();

		CommonScript.i.SaveGame ();
	}

	/// <summary>
	/// Grip and weight upgrade values are doubled in GetGrip and in the displayed deltas.
	/// </summary>
	int gripMultiple = 2;
	int weightMultiple = 2;

	/// <summary>
	/// Adds to the car's base HP the first N entries of the gearbox, nitro and engine tables, where
	/// N is each equipped count. An engine equipped at 2 adds engineUpgrades[0] and [1].
	/// </summary>
	float GetHP ()
	{
		float HP = carScript.HP;
		
		for (int i = 0; i < CommonScript.i.carItem [CommonScript.i.carSelected].gearboxUpgradeEquipped; i++)
			HP += carScript.gearboxUpgrades [i].value;
		
		for (int i = 0; i < CommonScript.i.carItem [CommonScript.i.carSelected].nitroUpgradeEquipped; i++)
			HP += carScript.nitroUpgrades [i].value;
		
		for (int i = 0; i < CommonScript.i.carItem [CommonScript.i.carSelected].engineUpgradeEquipped; i++)
			HP += carScript.engineUpgrades [i].value;
		
		return HP;
	}

	/// <summary>
	/// Starts from the traction threshold, adds twice each equipped tyre value and subtracts twice
	/// each equipped weight value.
	/// </summary>
	float GetGrip ()
	{
		float gripTreshold = carScript.tractionTreshold;
		
		for (int i = 0; i < CommonScript.i.carItem [CommonScript.i.carSelected].tyresUpgradeEquipped; i++)
			gripTreshold += carScript.tyresUpgrades [i].value * gripMultiple;

		for (int i = 0; i < CommonScript.i.carItem [CommonScript.i.carSelected].weightUpgradeEquipped; i++)
			gripTreshold -= carScript.weightUpgrades [i].value * gripMultiple;
		
		return gripTreshold;
	}

	/// <summary>
	/// Asks the Engine to recompute its upgrades and returns the upgradedMass it reports. How
	/// weight upgrades change the mass is decided inside Engine.
	/// </summary>
	float GetWeight ()
	{
		carScript.UpdateUpgrades ();
		return carScript.upgradedMass;
	}

	float upgradeValuePower;
	float upgradeValueGrip;
	float upgradeValueWeight;

	/// <summary>
	/// Shows the price of the next level of the selected upgrade with the buy button on. At level 5
	/// it shows "---" and hides the button.
	/// </summary>
	void UpdateUpgradePrice ()
	{
		CarItem car = CommonScript.i.carItem [CommonScript.i.carSelected];

		if (upgradeSelected == UpgradeType.ENGINE)
		{
			if (car.engineUpgrade < 5)
			{
				txtUpgradePrice.text = carScript.engineUpgrades [car.engineUpgrade].price + "$";
				btnBuy.gameObject.SetActive (true);
			} else
			{
				txtUpgradePrice.text = "---";
				btnBuy.gameObject.SetActive (false);
			}
		} else if (upgradeSelected == UpgradeType.GEARBOX)
		{
			if (car.gearboxUpgrade < 5)
			{
				txtUpgradePrice.text = carScript.gearboxUpgrades [car.gearboxUpgrade].price + "$";
				btnBuy.gameObject.SetActive (true);
			} else
			{
				txtUpgradePrice.text = "---";
				btnBuy.gameObject.SetActive (false);
			}
		} else if (upgradeSelected == UpgradeType.NITRO)
		{
			if (car.nitroUpgrade < 5)
			{
				txtUpgradePrice.text = carScript.nitroUpgrades [car.nitroUpgrade].price + "$";
				btnBuy.gameObject.SetActive (true);
			} else
			{
				txtUpgradePrice.text = "---";
				btnBuy.gameObject.SetActive (false);
			}
		} else if (upgradeSelected == UpgradeType.TYRES)
		{
			if (car.tyresUpgrade < 5)
			{
				txtUpgradePrice.text = carScript.tyresUpgrades [car.tyresUpgrade].price + "$";
				btnBuy.gameObject.SetActive (true);
			} else
			{
				txtUpgradePrice.text = "---";
				btnBuy.gameObject.SetActive (false);
			}
		} else if (upgradeSelected == UpgradeType.WEIGHT)
		{
			if (car.weightUpgrade < 5)
			{
				txtUpgradePrice.text = carScript.weightUpgrades [car.weightUpgrade].price + "$";
				btnBuy.gameObject.SetActive (true);
			} else
			{
				txtUpgradePrice.text = "---";
				btnBuy.gameObject.SetActive (false);
			}
		}
	}

	public void ShowNotEnoughMoney ()
	{
		// Shows the popup used by every purchase that the player's cash cannot cover.
		notEnoughMoney.SetActive (true);
	}

	public void CloseNotEnoughMoney ()
	{
		notEnoughMoney.SetActive (false);
	}

	/// <summary>
	/// Hides the end-of-career popup and stores the flag that keeps Awake from showing it again.
	/// </summary>
	public void CloseCareerWin ()
	{
		careerWin.SetActive (false);
		CommonScript.i.SaveBool ("careerWin", true);
	}

	/// <summary>
	/// Activates stage markers up to careerProgress / 6 and moves the selector to the chosen stage.
	/// A fully cleared stage selects enemy 5, and otherwise progress % 6 is used. With progress 14,
	/// stage 1 gives enemy 5 because 14 ≥ 12, and stage 2 gives enemy 2.
	/// </summary>
	void SelectStage (int stageID)
	{
		CommonScript.i.careerStageSelected = stageID;
		for (int i = 0; i < mapPoints.Count; i++)
		{
			if (CommonScript.i.careerProgress / 6 >= i)		
				mapPoints [i].gameObject.SetActive (true);
			else
				mapPoints [i].gameObject.SetActive (false);
			
			if (stageID == i)
				mapSelector.transform.position = mapPoints [i].transform.position;
		}

		if (CommonScript.i.careerProgress >= (CommonScript.i.careerStageSelected + 1) * 6)
		{
			CommonScript.i.careerEnemySelected = 5;
		} else
		{
			CommonScript.i.careerEnemySelected = CommonScript.i.careerProgress % 6;
		}

		txtTeamName.text = CommonScript.i.teamName [CommonScript.i.careerStageSelected];

		SetEnemyButtons ();
	}

	void SelectEnemy (int enemyID)
	{
		// The enemy is accepted if the stage is cleared or the slot is at or below progress % 6.
		// Otherwise the choice is ignored, but the buttons are still redrawn so the old selection
		// shows.
		if (CommonScript.i.careerProgress >= (CommonScript.i.careerStageSelected + 1) * 6 || enemyID <= CommonScript.i.careerProgress % 6)
			CommonScript.i.careerEnemySelected = enemyID;

		SetEnemyButtons ();
	}

	public void SelectStage1 ()
	{
		// Stage n opens only when careerProgress / 6 is at least n, so the first stage is always
		// available.
		if (CommonScript.i.careerProgress / 6 >= 0)
			SelectStage (0);
	}

	public void SelectStage2 ()
	{
		if (CommonScript.i.careerProgress / 6 >= 1)
			SelectStage (1);
	}

	public void SelectStage3 ()
	{
		if (CommonScript.i.careerProgress / 6 >= 2)
			SelectStage (2);
	}

	public void SelectStage4 ()
	{
		if (CommonScript.i.careerProgress / 6 >= 3)
			SelectStage (3);
	}

	public void SelectStage5 ()
	{
		if (CommonScript.i.careerProgress / 6 >= 4)
			SelectStage (4);
	}

	public void SelectStage6 ()
	{
		if (CommonScript.i.careerProgress / 6 >= 5)
			SelectStage (5);
	}

	public void SelectEnemy1 ()
	{
		// Each SelectEnemy wrapper passes a zero-based slot, here slot 0.
		SelectEnemy (0);
	}

	public void SelectEnemy2 ()
	{
		SelectEnemy (1);
	}

	public void SelectEnemy3 ()
	{
		SelectEnemy (2);
	}

	public void SelectEnemy4 ()
	{
		SelectEnemy (3);
	}

	public void SelectEnemy5 ()
	{
		SelectEnemy (4);
	}

	public void SelectEnemy6 ()
	{
		SelectEnemy (5);
	}
}
