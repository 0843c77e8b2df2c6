// Stand-in for Unity's PlayerPrefs: the values are kept in a text file (a key, a tab and the value a
// line), written at every change, so that progress is there at the next start. The file is the one
// that the PLAYERPREFS environment variable names, else playerprefs.txt in the working folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string file;

		static PlayerPrefs ()
		{
			path = Environment.GetEnvironmentVariable ("PLAYERPREFS") ?? "playerprefs.txt";
		}

		// Setting the path reads that file, as a new start of the game does.
		public static string path
		{
			get { return file; }
			set
			{
				file = value;
				values = new Dictionary<string, string> ();
				if (File.Exists (file))
				{
					foreach (string line in File.ReadAllLines (file))
						values [line.Substring (0, line.IndexOf ('\t'))] = line.Substring (line.IndexOf ('\t') + 1);
				}
			}
		}

		public static bool HasKey (string key)
		{
			return values.ContainsKey (key);
		}

		// A missing key reads 0, as in Unity.
		public static int GetInt (string key)
		{
			return values.TryGetValue (key, out string value) && int.TryParse (value, out int result) ? result : 0;
		}

		public static float GetFloat (string key)
		{
			return values.TryGetValue (key, out string value) && float.TryParse (value, NumberStyles.Float, CultureInfo.InvariantCulture, out float result) ? result : 0;
		}

		public static string GetString (string key)
		{
			return values.TryGetValue (key, out string value) ? value : "";
		}

		public static void SetInt (string key, int value)
		{
			SetString (key, value.ToString (CultureInfo.InvariantCulture));
		}

		public static void SetFloat (string key, float value)
		{
			SetString (key, value.ToString ("R", CultureInfo.InvariantCulture));
		}

		public static void SetString (string key, string value)
		{
			values [key] = value;
			File.WriteAllLines (file, values.Select (pair => pair.Key + "\t" + pair.Value));
		}
	}
}
