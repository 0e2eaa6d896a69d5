// Stand-in for the Unity engine (not Unity itself): the host-facing side. Scene registration and
// loading, the frame loop at a fixed step, the message calls (Awake, OnEnable, Start, FixedUpdate,
// Update, LateUpdate, OnDisable, OnDestroy), coroutines, deferred Destroy and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		/// <summary>Seconds a frame lasts; FixedUpdate runs once a frame at this step.</summary>
		public const float FrameTime = 0.02f;

		static List<GameObject> objects = new List<GameObject>();
		static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static List<string> pendingLoads = new List<string>();
		static List<Object> pendingDestroy = new List<Object>();
		static List<GameObject> built = new List<GameObject>();
		static bool building;
		static int suspended;
		static long nextOrder;

		/// <summary>True once Application.Quit was called.</summary>
		public static bool Quitting { get; internal set; }

		/// <summary>Registers the code that builds a scene, as the scene file would.</summary>
		public static void RegisterScene(string sceneName, Action build)
		{
			scenes[sceneName] = build;
		}

		/// <summary>Builds a scene at once; Application.LoadLevelAdditive does the same at the end of the frame.</summary>
		public static void LoadScene(string sceneName)
		{
			Action build;
			if (!scenes.TryGetValue(sceneName, out build))
			{
				Debug.LogError("No scene named '" + sceneName + "' is registered with the engine stand-in.");
				return;
			}
			bool wasBuilding = building;
			building = true;
			List<GameObject> before = built;
			built = new List<GameObject>();
			try
			{
				build();
			}
			finally
			{
				building = wasBuilding;
			}
			List<GameObject> created = built;
			built = before;
			if (!building)
			{
				foreach (GameObject go in created)
				{
					Activate(go);
				}
			}
			else
			{
				built.AddRange(created);
			}
		}

		/// <summary>Marks a GameObject and its children as a prefab asset: no messages, not found.</summary>
		public static void MarkAsset(GameObject go)
		{
			go.isAsset = true;
			objects.Remove(go);
			foreach (Transform child in go.transform.children)
			{
				MarkAsset(child.gameObject);
			}
		}

		/// <summary>Runs one frame.</summary>
		public static void Step()
		{
			Time.Advance(FrameTime);
			RunStarts();
			// Runs exactly once per frame because a frame here always lasts the fixed step; Unity
			// runs FixedUpdate zero or more times per frame, depending on how long the frame
			// really took.
			Call("FixedUpdate");
			Physics2D.Step(FrameTime);
			RunStarts();
			Input.SendMouseMessages();
			Call("Update");
			AudioSource.Advance(FrameTime);
			RunCoroutines();
			RunStarts();
			Call("LateUpdate");
			EndOfFrame();
			Input.EndFrame();
		}

		/// <summary>Destroys every object (OnDestroy runs) and forgets scenes, time and input.</summary>
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (go.transform.parent == null)
				{
					DestroyNow(go);
				}
			}
			objects.Clear();
			scenes.Clear();
			pendingLoads.Clear();
			pendingDestroy.Clear();
			Quitting = false;
			Time.Reset();
			Input.EndFrame();
			Physics2D.Reset();
		}

		internal static IEnumerable<GameObject> Objects()
		{
			return objects.ToArray();
		}

		internal static void RequestLoad(string sceneName)
		{
			pendingLoads.Add(sceneName);
		}

		internal static void Register(GameObject go)
		{
			objects.Add(go);
			if (building)
			{
				built.Add(go);
			}
		}

		static bool Quiet(GameObject go)
		{
			return building || suspended > 0 || go.isAsset || go.destroyed;
		}

		internal static void ComponentAdded(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b == null)
			{
				return;
			}
			b.order = nextOrder++;
			if (!Quiet(c.gameObject))
			{
				Activate(c.gameObject);
			}
		}

		internal static void ActiveChanged(GameObject go, bool wasActive)
		{
			if (Quiet(go))
			{
				return;
			}
			bool now = go.activeInHierarchy;
			if (now && !wasActive)
			{
				Activate(go);
			}
			else if (!now && wasActive)
			{
				Deactivate(go);
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (Quiet(b.gameObject) || !b.awoken)
			{
				return;
			}
			if (b.enabled && b.gameObject.activeInHierarchy && !b.enableNotified)
			{
				b.enableNotified = true;
				Messages.Send(b, "OnEnable", null);
			}
			else if (!b.enabled && b.enableNotified)
			{
				b.enableNotified = false;
				Messages.Send(b, "OnDisable", null);
			}
		}

		static void Activate(GameObject go)
		{
			if (go.destroyed || go.isAsset || !go.activeInHierarchy)
			{
				return;
			}
			foreach (Component c in go.components.ToArray())
			{
				Behaviour b = c as Behaviour;
				if (b == null || b.destroyed)
				{
					continue;
				}
				if (!b.awoken)
				{
					b.awoken = true;
					Messages.Send(b, "Awake", null);
				}
				if (!go.activeInHierarchy)
				{
					return;
				}
				if (b.enabled && !b.enableNotified && !b.destroyed)
				{
					b.enableNotified = true;
					Messages.Send(b, "OnEnable", null);
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				Activate(child.gameObject);
			}
		}

		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				Behaviour b = c as Behaviour;
				if (b != null && b.enableNotified)
				{
					b.enableNotified = false;
					MonoBehaviour mb = b as MonoBehaviour;
					if (mb != null)
					{
						mb.coroutines.Clear();
					}
					Messages.Send(b, "OnDisable", null);
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				Deactivate(child.gameObject);
			}
		}

		internal static void Destroy(Object obj, bool immediate)
		{
			if (obj == null)
			{
				return;
			}
			if (immediate)
			{
				DestroyNow(obj);
			}
			else
			{
				pendingDestroy.Add(obj);
			}
		}

		static void DestroyNow(Object obj)
		{
			if (obj == null)
			{
				return;
			}
			GameObject go = obj as GameObject;
			if (go != null)
			{
				Deactivate(go);
				DestroyHierarchy(go);
				Transform parent = go.transform.parent;
				if (parent != null)
				{
					parent.children.Remove(go.transform);
				}
				return;
			}
			Component c = obj as Component;
			if (c != null)
			{
				Behaviour b = c as Behaviour;
				if (b != null && b.enableNotified)
				{
					b.enableNotified = false;
					Messages.Send(b, "OnDisable", null);
				}
				if (b != null && b.awoken)
				{
					Messages.Send(b, "OnDestroy", null);
				}
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				return;
			}
			obj.destroyed = true;
		}

		static void DestroyHierarchy(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				Behaviour b = c as Behaviour;
				if (b != null && b.awoken && !b.destroyed)
				{
					Messages.Send(b, "OnDestroy", null);
				}
				c.destroyed = true;
			}
			go.destroyed = true;
			objects.Remove(go);
			foreach (Transform child in go.transform.children.ToArray())
			{
				DestroyHierarchy(child.gameObject);
			}
		}

		static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				foreach (Component c in go.components)
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (b != null && b.enabled)
					{
						list.Add(b);
					}
				}
			}
			list.Sort((a, b) => a.order.CompareTo(b.order));
			return list;
		}

		static bool Live(MonoBehaviour b)
		{
			return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy && !b.gameObject.isAsset;
		}

		static void RunStarts()
		{
			while (true)
			{
				List<MonoBehaviour> pending = Behaviours().FindAll(b => b.awoken && !b.started);
				if (pending.Count == 0)
				{
					return;
				}
				foreach (MonoBehaviour b in pending)
				{
					if (Live(b) && !b.started)
					{
						b.started = true;
						Messages.Send(b, "Start", null);
					}
				}
			}
		}

		static void Call(string message)
		{
			foreach (MonoBehaviour b in Behaviours())
			{
				if (b.started && Live(b))
				{
					Messages.Send(b, message, null);
				}
			}
		}

		static void RunCoroutines()
		{
			// Behaviours() lists only enabled components, so the coroutines of a disabled
			// MonoBehaviour pause here until it is enabled again; in Unity they keep running until
			// the GameObject is deactivated or destroyed.
			foreach (MonoBehaviour b in Behaviours())
			{
				foreach (IEnumerator routine in b.coroutines.ToArray())
				{
					if (!Live(b))
					{
						break;
					}
					bool more;
					try
					{
						more = routine.MoveNext();
					}
					catch (Exception e)
					{
						Debug.LogError(e);
						more = false;
					}
					if (!more)
					{
						b.coroutines.Remove(routine);
					}
				}
			}
		}

		static void EndOfFrame()
		{
			while (pendingDestroy.Count > 0)
			{
				Object[] list = pendingDestroy.ToArray();
				pendingDestroy.Clear();
				foreach (Object obj in list)
				{
					DestroyNow(obj);
				}
			}
			while (pendingLoads.Count > 0)
			{
				string sceneName = pendingLoads[0];
				pendingLoads.RemoveAt(0);
				LoadScene(sceneName);
			}
		}

		//---------------------------------------------------------------------
		// Instantiate: clones a hierarchy; public and [SerializeField] fields are copied, references
		// into the original hierarchy point at the clone's parts.
		//---------------------------------------------------------------------

		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject clone;
			suspended++;
			try
			{
				clone = CloneObject(source, null, map);
				foreach (KeyValuePair<object, object> pair in map)
				{
					if (pair.Key is Component && !(pair.Key is Transform))
					{
						CopyFields(pair.Key, pair.Value, map);
					}
				}
				clone.name = source.name + "(Clone)";
				if (position.HasValue)
				{
					clone.transform.localPosition = position.Value;
					clone.transform.localRotation = rotation.Value;
				}
			}
			finally
			{
				suspended--;
			}
			if (!Quiet(clone))
			{
				Activate(clone);
			}
			return (Object)map[original];
		}

		static GameObject CloneObject(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(source.name);
			go.layer = source.layer;
			go.tag = source.tag;
			go.SetActive(source.activeSelf);
			map[source] = go;
			map[source.transform] = go.transform;
			Transform t = go.transform;
			t.localPosition = source.transform.localPosition;
			t.localRotation = source.transform.localRotation;
			t.localScale = source.transform.localScale;
			if (parent != null)
			{
				Vector3 local = t.localPosition;
				Quaternion localRotation = t.localRotation;
				t.parent = parent;
				t.localPosition = local;
				t.localRotation = localRotation;
			}
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed)
				{
					continue;
				}
				Component copy = go.AddComponent(c.GetType());
				Behaviour b = c as Behaviour;
				if (b != null)
				{
					((Behaviour)copy).enabled = b.enabled;
				}
				map[c] = copy;
			}
			foreach (Transform child in source.transform.children)
			{
				CloneObject(child.gameObject, t, map);
			}
			return go;
		}

		static void CopyFields(object source, object target, Dictionary<object, object> map)
		{
			for (Type type = source.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(Behaviour)
				&& type != typeof(Component) && type != typeof(Object) && type != typeof(object); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Readonly fields pass this test and are copied too, whereas Unity's
					// serializer skips them, so a Unity clone keeps the value its own construction
					// set.
					if (field.IsNotSerialized || typeof(Delegate).IsAssignableFrom(field.FieldType)
						|| !(field.IsPublic || field.IsDefined(typeof(SerializeField), false)))
					{
						continue;
					}
					field.SetValue(target, MapValue(field.GetValue(source), map));
				}
			}
		}

		static object MapValue(object value, Dictionary<object, object> map)
		{
			if (value == null || value is string || value.GetType().IsValueType || value is Delegate)
			{
				return value;
			}
			object mapped;
			if (map.TryGetValue(value, out mapped))
			{
				return mapped;
			}
			if (value is Object)
			{
				return value;
			}
			Array array = value as Array;
			if (array != null)
			{
				Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(MapValue(array.GetValue(i), map), i);
				}
				return copy;
			}
			IList list = value as IList;
			if (list != null && value.GetType().IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list)
				{
					copy.Add(MapValue(item, map));
				}
				return copy;
			}
			if (value.GetType().IsSerializable)
			{
				object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(value.GetType());
				ConstructorInfo ctor = value.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (ctor != null)
				{
					copy = ctor.Invoke(null);
				}
				CopyFields(value, copy, map);
				return copy;
			}
			return value;
		}
	}

	/// <summary>Calls a message by name on the most derived type that declares it, public or not.</summary>
	internal static class Messages
	{
		static Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

		public static void Send(Behaviour target, string message, object value)
		{
			MonoBehaviour b = target as MonoBehaviour;
			if (b == null)
			{
				return;
			}
			MethodInfo method = Find(b.GetType(), message);
			if (method == null)
			{
				return;
			}
			try
			{
				method.Invoke(b, method.GetParameters().Length == 0 ? null : new object[] { value });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException);
			}
		}

		static MethodInfo Find(Type type, string message)
		{
			MethodInfo found;
			if (cache.TryGetValue((type, message), out found))
			{
				return found;
			}
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == message && m.GetParameters().Length <= 1)
					{
						found = m;
						break;
					}
				}
				if (found != null)
				{
					break;
				}
			}
			cache[(type, message)] = found;
			return found;
		}
	}
}
