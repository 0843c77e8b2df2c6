using System;
using System.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

// Each test starts the game as the example does, on a save file of its own.
public abstract class GameTest : IDisposable
{
	protected GameTest ()
	{
		if (CommonScript.i)
			Object.Destroy (CommonScript.i.gameObject);
		PlayerPrefs.path = Path.GetTempFileName ();
		Host.quit = false;
		Program.Start ();
	}

	public void Dispose ()
	{
		File.Delete (PlayerPrefs.path);
	}

	protected static MenuScript menu
	{
		get { return Object.FindObjectOfType<MenuScript> (); }
	}

	protected static CommonScript common
	{
		get { return CommonScript.i; }
	}

	// Quits and starts again on the same save file.
	protected static void Restart ()
	{
		Object.Destroy (CommonScript.i.gameObject);
		PlayerPrefs.path = PlayerPrefs.path;
		Program.Start ();
	}

	protected static string Run (params string[] lines)
	{
		string screen = null;
		foreach (string line in lines)
			screen = Program.Run (line);
		return screen;
	}
}
