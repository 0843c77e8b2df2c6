// Stand-in for the part of the Unity engine that runs the game: scenes built by the builders that the
// host registers, the frame loop (Awake, Start, Update, coroutines, OnDisable), Time, Input,
// Application and Debug. The host (the example) calls LoadScene, Press and Frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class Host
	{
		class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator routine;
			public double until;
		}

		public static Dictionary<string, Action> scenes = new Dictionary<string, Action> ();
		public static List<GameObject> objects = new List<GameObject> ();
		public static bool quit;

		internal static bool building;
		internal static string sceneToLoad;
		internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode> ();

		static HashSet<KeyCode> keysPressed = new HashSet<KeyCode> ();
		static List<Routine> routines = new List<Routine> ();
		static double time;

		// Unloads every object not kept by DontDestroyOnLoad, builds the scene, then Awakes it.
		public static void LoadScene (string name)
		{
			sceneToLoad = null;
			foreach (GameObject obj in objects.ToArray ())
			{
				if (!obj.root.kept)
					Object.Destroy (obj);
			}
			building = true;
			scenes [name] ();
			building = false;
			Awake (Behaviours ());
		}

		// A prefab is kept out of the scene: never Awaked, updated or shown.
		public static void MakePrefab (GameObject prefab)
		{
			objects.Remove (prefab);
			foreach (Transform child in prefab.transform)
				MakePrefab (child.gameObject);
		}

		// The key reads as down in the next frame.
		public static void Press (KeyCode key)
		{
			keysPressed.Add (key);
		}

		public static void Frame (float deltaTime)
		{
			if (sceneToLoad != null)
				LoadScene (sceneToLoad);
			Time.deltaTime = deltaTime;
			time += deltaTime;
			keysDown = keysPressed;
			keysPressed = new HashSet<KeyCode> ();

			List<MonoBehaviour> behaviours = Behaviours ();
			Routine[] waiting = routines.ToArray ();
			foreach (MonoBehaviour behaviour in behaviours)
			{
				if (behaviour && !behaviour.started && behaviour.gameObject.activeInHierarchy)
				{
					behaviour.started = true;
					behaviour.Send ("Start");
				}
			}
			foreach (MonoBehaviour behaviour in behaviours)
			{
				if (behaviour && behaviour.started && behaviour.gameObject.activeInHierarchy)
					behaviour.Send ("Update");
			}
			foreach (Routine routine in waiting)
			{
				if (!routine.owner)
					routines.Remove (routine);
				else if (time >= routine.until)
					Step (routine);
			}
			keysDown.Clear ();
		}

		internal static void Awake (List<MonoBehaviour> behaviours)
		{
			foreach (MonoBehaviour behaviour in behaviours)
			{
				if (behaviour && !behaviour.awoken)
				{
					behaviour.awoken = true;
					behaviour.Send ("Awake");
				}
			}
		}

		internal static void StartCoroutine (MonoBehaviour owner, IEnumerator routine)
		{
			Routine started = new Routine { owner = owner, routine = routine };
			routines.Add (started);
			Step (started);
		}

		static void Step (Routine routine)
		{
			if (!routine.routine.MoveNext ())
				routines.Remove (routine);
			else
				routine.until = time + (routine.routine.Current is WaitForSeconds wait ? wait.seconds : 0);
		}

		static List<MonoBehaviour> Behaviours ()
		{
			return objects.SelectMany (obj => obj.components.OfType<MonoBehaviour> ()).ToList ();
		}
	}

	public class WaitForSeconds
	{
		public float seconds;

		public WaitForSeconds (float seconds)
		{
			this.seconds = seconds;
		}
	}

	public static class Time
	{
		public static float deltaTime;
	}

	public enum KeyCode
	{
		Escape,
		LeftArrow,
		RightArrow,
		U
	}

	public static class Input
	{
		public static bool GetKeyDown (KeyCode key)
		{
			return Host.keysDown.Contains (key);
		}
	}

	public static class Application
	{
		public static int targetFrameRate;

		public static void Quit ()
		{
			Host.quit = true;
		}

		// The scene is loaded at the start of the next frame.
		public static void LoadLevel (string name)
		{
			Host.sceneToLoad = name;
		}
	}

	// The log goes to standard error, beside the screen that the host prints.
	public static class Debug
	{
		public static void Log (object message)
		{
			Console.Error.WriteLine (message);
		}
	}
}
