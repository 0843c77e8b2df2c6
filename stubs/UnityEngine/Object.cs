// Stand-in for the Unity engine's object model: Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject and Transform. Objects live in Host's scene list; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public virtual string name { get; set; }

		internal bool destroyed;

		// As in Unity, a destroyed object reads false, like null.
		public static implicit operator bool (Object obj)
		{
			return obj != null && !obj.destroyed;
		}

		internal Object Clone ()
		{
			return (Object)MemberwiseClone ();
		}

		// Copies the whole hierarchy, points the copies' fields that held a part of the original at the
		// matching part of the copy, then Awakes the copy.
		public static Object Instantiate (Object original, Vector3 position, Quaternion rotation)
		{
			// The copy keeps the original's name here, where Unity appends (Clone), and only a
			// GameObject may be passed.
			Dictionary<Object, Object> copies = new Dictionary<Object, Object> ();
			List<MonoBehaviour> behaviours = new List<MonoBehaviour> ();
			GameObject copy = ((GameObject)original).Copy (copies, behaviours);
			foreach (Object obj in copies.Values)
			{
				foreach (FieldInfo field in obj.GetType ().GetFields (BindingFlags.Instance | BindingFlags.Public))
				{
					if (field.GetValue (obj) is Object value && copies.ContainsKey (value))
						field.SetValue (obj, copies [value]);
				}
			}
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			if (!Host.building)
				Host.Awake (behaviours);
			return copy;
		}

		/// <summary>
		/// Destruction happens at once and takes only a GameObject here, whereas Unity waits for
		/// the end of the frame and also destroys a single component.
		/// </summary>
		public static void Destroy (Object obj)
		{
			if (!obj)
				return;
			GameObject gameObject = (GameObject)obj;
			gameObject.DestroyTree ();
			gameObject.transform.parent = null;
		}

		public static void DontDestroyOnLoad (Object obj)
		{
			GameObject gameObject = obj as GameObject ?? ((Component)obj).gameObject;
			gameObject.kept = true;
		}

		/// <summary>
		/// Searches every object in Host's list, inactive ones included, unlike Unity, which by
		/// default skips inactive objects.
		/// </summary>
		public static T FindObjectOfType<T> () where T : Object
		{
			foreach (GameObject obj in Host.objects)
			{
				T found = obj.GetComponent<T> ();
				if (found)
					return found;
			}
			return null;
		}
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component> ();
		internal bool kept;

		public Transform transform { get; private set; }
		public bool activeSelf { get; private set; } = true;

		public GameObject () : this ("New Game Object")
		{
		}

		public GameObject (string name)
		{
			this.name = name;
			transform = AddComponent<Transform> ();
			Host.objects.Add (this);
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeInHierarchy
		{
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		internal GameObject root
		{
			get { return transform.parent == null ? this : transform.parent.gameObject.root; }
		}

		/// <summary>
		/// Only sets the flag here, while Unity's SetActive also sends OnEnable or OnDisable to the
		/// object's scripts.
		/// </summary>
		public void SetActive (bool value)
		{
			activeSelf = value;
		}

		public T GetComponent<T> ()
		{
			return components.OfType<T> ().FirstOrDefault ();
		}

		public T[] GetComponents<T> ()
		{
			return components.OfType<T> ().ToArray ();
		}

		public T AddComponent<T> () where T : Component, new()
		{
			T component = new T ();
			component.gameObject = this;
			components.Add (component);
			if (!Host.building && component is MonoBehaviour behaviour)
				Host.Awake (new List<MonoBehaviour> { behaviour });
			return component;
		}

		internal GameObject Copy (Dictionary<Object, Object> copies, List<MonoBehaviour> behaviours)
		{
			GameObject copy = new GameObject (name);
			copy.activeSelf = activeSelf;
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localScale = transform.localScale;
			copy.transform.rotation = transform.rotation;
			copies [this] = copy;
			copies [transform] = copy.transform;
			foreach (Component component in components.Where (c => !(c is Transform)))
			{
				Component clone = (Component)component.Clone ();
				clone.gameObject = copy;
				copy.components.Add (clone);
				copies [component] = clone;
				if (clone is MonoBehaviour behaviour)
					behaviours.Add (behaviour);
			}
			foreach (Transform child in transform.children)
				child.gameObject.Copy (copies, behaviours).transform.parent = copy.transform;
			return copy;
		}

		internal void DestroyTree ()
		{
			bool active = activeInHierarchy;
			destroyed = true;
			Host.objects.Remove (this);
			foreach (Component component in components)
			{
				if (active && component is MonoBehaviour behaviour && behaviour.awoken)
					behaviour.Send ("OnDisable");
				component.destroyed = true;
			}
			foreach (Transform child in transform.children.ToArray ())
				child.gameObject.DestroyTree ();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public T GetComponent<T> ()
		{
			return gameObject.GetComponent<T> ();
		}

		public T[] GetComponents<T> ()
		{
			return gameObject.GetComponents<T> ();
		}
	}

	public class Behaviour : Component
	{
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;

		public void StartCoroutine (IEnumerator routine)
		{
			Host.StartCoroutine (this, routine);
		}

		// Sends an engine message (Awake, Start, Update, OnDisable) to the script's method of that name.
		internal void Send (string message)
		{
			MethodInfo method = GetType ().GetMethod (message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (method != null)
				method.Invoke (this, BindingFlags.DoNotWrapExceptions, null, null, null);
		}
	}

	public class ScriptableObject : Object
	{
	}

	// Positions add up along the parents; rotation and scale do not carry over to children.
	public class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		internal List<Transform> children = new List<Transform> ();

		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Quaternion rotation = Quaternion.identity;

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				if (parentTransform != null)
					parentTransform.children.Remove (this);
				parentTransform = value;
				if (value != null)
					value.children.Add (this);
			}
		}

		public Vector3 position
		{
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = parent == null ? value : value - parent.position; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler (value.x, value.y, value.z); }
		}

		public IEnumerator GetEnumerator ()
		{
			return children.ToArray ().GetEnumerator ();
		}

		public Transform FindChild (string path)
		{
			Transform found = this;
			foreach (string childName in path.Split ('/'))
			{
				found = found.children.Find (t => t.name == childName);
				if (found == null)
					return null;
			}
			return found;
		}

		public void Translate (float x, float y, float z)
		{
			localPosition = localPosition + new Vector3 (x, y, z);
		}

		public void Rotate (Vector3 eulers)
		{
			eulerAngles = eulerAngles + eulers;
		}
	}
}
