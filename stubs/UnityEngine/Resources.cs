// Stand-in for Unity's Resources: it reads the project's data under src/Resources, copied beside the
// program. Each object is a plain JSON file; the file's name is the object's name.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
	public static class Resources
	{
		static JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter () } };

		static string folder
		{
			get { return Path.Combine (AppContext.BaseDirectory, "Resources"); }
		}

		public static T Load<T> (string path) where T : Object
		{
			string file = Path.Combine (folder, path + ".json");
			if (!File.Exists (file))
				return null;
			T obj = JsonSerializer.Deserialize<T> (File.ReadAllText (file), options);
			obj.name = Path.GetFileNameWithoutExtension (file);
			return obj;
		}

		public static T[] LoadAll<T> (string path) where T : Object
		{
			return Directory.GetFiles (Path.Combine (folder, path), "*.json").OrderBy (file => file, StringComparer.Ordinal)
				.Select (file => Load<T> (path + "/" + Path.GetFileNameWithoutExtension (file))).ToArray ();
		}
	}
}
