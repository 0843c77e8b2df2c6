// The example plays Unity's part: it loads the menu scene, runs the frames at 60 a second, reads typed
// lines from standard input and prints what the screen shows after each (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Program
{
	public const float FRAME = 1f / 60f;

	public static void Main ()
	{
		Start ();
		Console.WriteLine (Screen ());
		string line;
		while (!Host.quit && (line = Console.ReadLine ()) != null)
		{
			Console.WriteLine ("> " + line);
			Console.WriteLine (Run (line));
		}
	}

	public static void Start ()
	{
		Scenes.Register ();
		Host.LoadScene ("Menu");
		Host.Frame (FRAME);
	}

	// A KeyCode name presses that key; "wait S" runs S seconds; "Simulate N" plays the editor's car
	// inspector; any other word clicks the method of that name, with the rest of the line as its text.
	public static string Run (string line)
	{
		string[] words = line.Trim ().Split (' ', 2);
		string argument = words.Length > 1 ? words [1] : null;
		if (words [0] == "")
			return Screen ();
		if (Enum.IsDefined (typeof (KeyCode), words [0]))
		{
			Host.Press (Enum.Parse<KeyCode> (words [0]));
			Host.Frame (FRAME);
		} else if (words [0] == "wait")
		{
			for (int frame = (int)Math.Round (float.Parse (argument, CultureInfo.InvariantCulture) * 60); frame > 0 && !Host.quit; frame--)
				Host.Frame (FRAME);
		} else if (words [0] == "Simulate")
		{
			return Simulate (int.Parse (argument));
		} else
		{
			if (!Click (words [0], argument))
				return "no button " + words [0];
			Host.Frame (FRAME);
		}
		return Screen ();
	}

	// The inspector simulates a copy of the car with its base stats.
	static string Simulate (int car)
	{
		GameObject copy = Object.Instantiate (CommonScript.i.cars [car], Vector3.zero, Quaternion.identity) as GameObject;
		Engine engine = copy.GetComponent<Engine> ();
		engine.UpdateEnemyUpgrades ();
		engine.Simulate ();
		Object.Destroy (copy);
		return string.Format (CultureInfo.InvariantCulture, "{0}: 0-100 km/h {1:0.000}s, 0-200 km/h {2:0.000}s, 1/4 mile {3:0.000}s, 1/2 mile {4:0.000}s, 1 mile {5:0.000}s",
			copy.name, engine.speedLimit1, engine.speedLimit2, engine.distance1time, engine.distance2time, engine.distance3time);
	}

	// Unity sends a click to the method of that name: on the menu, the player's car in a race, or
	// CommonScript for the settings.
	static bool Click (string method, string argument)
	{
		Game game = CommonScript.i.gameScript;
		MonoBehaviour[] scripts = { Object.FindObjectOfType<MenuScript> (), game ? game.player : null, CommonScript.i };
		foreach (MonoBehaviour script in scripts)
		{
			MethodInfo info = script ? script.GetType ().GetMethod (method, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) : null;
			if (info == null)
				continue;
			object[] arguments = info.GetParameters ().Select (p => Convert.ChangeType (argument, p.ParameterType, CultureInfo.InvariantCulture)).ToArray ();
			info.Invoke (script, BindingFlags.DoNotWrapExceptions, null, arguments, null);
			return true;
		}
		return false;
	}

	// What the screen shows: cash, the panels shown, then every text, fill, sprite, toggle, colour
	// item and car that is shown.
	public static string Screen ()
	{
		List<string> panels = new List<string> ();
		List<string> lines = new List<string> ();
		foreach (GameObject obj in Host.objects.Where (o => o.activeInHierarchy))
		{
			if (Inside<ColorItem> (obj.transform.parent) || Inside<Engine> (obj.transform.parent))
				continue;
			string path = Path (obj.transform);
			foreach (Component component in obj.GetComponents<Component> ())
			{
				if (component is UIElement)
					panels.Add (obj.name);
				else if (component is tk2dTextMesh text && text.text != "")
					lines.Add (path + ": " + text.text + (text.color.Equals (Color.white) ? "" : " " + Show (text.color)));
				else if (component is tk2dClippedSprite clipped)
					lines.Add (path + ": fill " + Show (clipped.ClipRect.width) + " x " + Show (clipped.ClipRect.height));
				else if (component is tk2dSprite sprite && sprite.spriteName != "")
					lines.Add (path + ": sprite \"" + sprite.spriteName + "\" " + Show (sprite.color));
				else if (component is tk2dUIToggleButton toggle && toggle.IsOn)
					lines.Add (path + ": on");
				else if (component is UpgradeButton button && button.selection.activeSelf)
					lines.Add (path + ": picked");
				else if (component is ColorItem item)
					lines.Add ("colour " + item.colorName + ": " + (item.owned ? "owned" : "locked " + item.price + "$") + (item.selection.activeSelf ? ", selected" : ""));
				else if (component is Engine car)
					lines.Add ("car " + obj.name + ": colour " + Show (car.baseColor) + (car.menu ? "" : ", gear " + car.currentGear + ", " + Show (car.kph) + " km/h, " + Show (car.distance) + " m" + (car.finished ? ", finished in " + Show (car.raceTime) + "s" : "")));
				else if (component is Game game)
					lines.Add ("rpm needle " + Show (game.sprite.transform.rotation.eulerAngles.z) + " degrees, traction light " + (game.tcObj.activeSelf ? "on" : "off"));
			}
			if (obj.name == "selector")
				lines.Add (path + ": at x " + Show (obj.transform.position.x));
			if (obj.name == "tableSettings")
				lines.Add ("music " + (CommonScript.i.music ? "on" : "off") + " (volume " + Show (Object.FindObjectOfType<MenuScript> ().audioSource.volume) + "), sounds " + (CommonScript.i.sounds ? "on" : "off"));
		}
		return "cash " + CommonScript.i.cash + "$ | panels: " + string.Join (", ", panels) + "\n  " + string.Join ("\n  ", lines);
	}

	static bool Inside<T> (Transform transform)
	{
		return transform != null && (transform.GetComponent<T> () != null || Inside<T> (transform.parent));
	}

	static string Path (Transform transform)
	{
		return transform.parent == null ? transform.name : Path (transform.parent) + "/" + transform.name;
	}

	static string Show (float value)
	{
		return value.ToString ("0.###", CultureInfo.InvariantCulture);
	}

	static string Show (Color color)
	{
		return "(" + Show (color.r) + ", " + Show (color.g) + ", " + Show (color.b) + ", " + Show (color.a) + ")";
	}
}
