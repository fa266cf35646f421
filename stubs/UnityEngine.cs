// Stand-in for the Unity engine (a host, not rebuilt): the scene, frames, messages, prefabs and the
// bridge to Java that Main and BaseHelp call, doing just what they rely on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine {

	public class Object {
		static List<Object> doomed = new List<Object>();
		internal bool destroyed;
		string objectName;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		// A destroyed object compares equal to null, as in Unity.
		static bool Dead(Object o) { return (object)o == null || o.destroyed; }
		public static bool operator ==(Object a, Object b) { return (object)a == (object)b || Dead(a) && Dead(b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return this == o as Object; }
		public override int GetHashCode() { return base.GetHashCode(); }

		// Takes effect at the end of the frame.
		public static void Destroy(Object obj) { doomed.Add(obj); }

		/// <summary>
		/// Only a GameObject may be passed here; Unity's DestroyImmediate also accepts components.
		/// </summary>
		public static void DestroyImmediate(Object obj) { ((GameObject)obj).Kill(); }

		internal static void EndFrame() {
			// Only GameObjects are destroyed here, and a component passed to Destroy is ignored;
			// Unity removes it.
			foreach (Object o in doomed.ToArray())
				if (o is GameObject g && !g.destroyed)
					g.Kill();
			doomed.Clear();
		}

		public static Object Instantiate(Object original) {
			GameObject copy = ((GameObject)original).Copy();
			copy.name = original.name + "(Clone)";
			return copy;
		}
	}

	public class GameObject : Object {
		internal static List<GameObject> all = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		internal bool prefab;
		bool activeSelf = true;
		public Transform transform;

		public GameObject(string name) {
			this.name = name;
			transform = (Transform)AddComponent(typeof(Transform));
			all.Add(this);
		}

		public bool active {
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.active); }
			set { activeSelf = value; }
		}

		public void SetActive(bool value) { activeSelf = value; }

		// An active object of the scene: never a prefab that Resources.Load returned, nor its children.
		public static GameObject Find(string name) {
			// A name containing '/' is matched as a whole name here, while Unity's Find walks it
			// as a path.
			foreach (GameObject g in all)
				if (g.name == name && g.active && !g.Root().prefab)
					return g;
			return null;
		}

		internal GameObject Root() {
			Transform t = transform;
			while (t.parent != null)
				t = t.parent;
			return t.gameObject;
		}

		public T GetComponent<T>() where T : Component {
			foreach (Component c in components)
				if (c is T)
					return (T)c;
			return null;
		}

		public T GetComponentInChildren<T>() where T : Component {
			T found = GetComponent<T>();
			for (int i = 0; found == null && i < transform.childCount; i++)
				found = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
			return found;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type) {
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			// Awake runs at once, even on an inactive object; Unity defers it until the object
			// becomes active.
			c.Call("Awake", null);
			return c;
		}

		// Calls the method of that name, public or not, on each component that has one.
		public void SendMessage(string method, object value = null) {
			// A message that no component handles is ignored here; Unity by default logs an error
			// for it.
			foreach (Component c in components.ToArray())
				c.Call(method, value);
		}

		internal GameObject Copy() {
			GameObject copy = new GameObject(name);
			copy.activeSelf = activeSelf;
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localScale = transform.localScale;
			// The copies get no Awake call, unlike Unity, which awakes the components of an
			// instantiated active object.
			foreach (Component c in components)
				if (!(c is Transform))
					copy.components.Add(c.CopyTo(copy));
			for (int i = 0; i < transform.childCount; i++)
				transform.GetChild(i).gameObject.Copy().transform.parent = copy.transform;
			return copy;
		}

		internal void Kill() {
			destroyed = true;
			all.Remove(this);
			foreach (Transform child in transform.children.ToArray())
				child.gameObject.Kill();
			transform.parent = null;
		}
	}

	public class Component : Object {
		public GameObject gameObject;

		public Transform transform { get { return gameObject.transform; } }

		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }

		public void SendMessage(string method, object value = null) { gameObject.SendMessage(method, value); }

		internal void Call(string method, object value) {
			MethodInfo m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m != null)
				m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value });
		}

		internal Component CopyTo(GameObject owner) {
			Component c = (Component)MemberwiseClone();
			c.gameObject = owner;
			return c;
		}
	}

	public class MonoBehaviour : Component {
		bool started;

		// The host runs a frame: Start before the first Update, Update on active objects, then the destroys.
		public static void RunFrame() {
			foreach (GameObject g in GameObject.all.ToArray())
				if (g.active && !g.Root().prefab)
					foreach (Component c in g.components.ToArray())
						if (c is MonoBehaviour m) {
							if (!m.started) {
								m.started = true;
								m.Call("Start", null);
							}
							m.Call("Update", null);
						}
			EndFrame();
		}
	}

	public class Transform : Component {
		Transform parentTransform;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Transform parent {
			get { return parentTransform; }
			// The local position and scale stay as they were, unlike Unity, where setting parent
			// keeps the world position.
			set {
				if (parentTransform != null)
					parentTransform.children.Remove(this);
				parentTransform = value;
				if (value != null)
					value.children.Add(this);
			}
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index) { return children[index]; }

		public Transform Find(string path) {
			Transform t = this;
			foreach (string part in path.Split('/')) {
				t = t.children.Find(c => c.name == part);
				if (t == null)
					return null;
			}
			return t;
		}

		public Transform FindChild(string path) { return Find(path); }
	}

	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		/// <summary>
		/// Gives plain float text, unlike Unity, which formats each component to fixed decimals.
		/// </summary>
		public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
	}

	public struct Vector4 {
		public float x, y, z, w;
		public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
	}

	// Set by the host.
	public static class Screen {
		public static int width, height;
	}

	public static class Application {
		public static bool isPlaying = true;
	}

	public static class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
	}

	// Prefabs are plain text layouts in Resources/: a line a child object, its path below the prefab,
	// then after a colon its widget types.
	public static class Resources {
		static Dictionary<string, GameObject> loaded = new Dictionary<string, GameObject>();

		public static Object Load(string name) {
			GameObject prefab;
			if (loaded.TryGetValue(name, out prefab))
				return prefab;
			prefab = new GameObject(name);
			prefab.prefab = true;
			foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", name))) {
				string[] part = line.Split(':');
				int cut = part[0].LastIndexOf('/');
				GameObject child = new GameObject(part[0].Substring(cut + 1));
				child.transform.parent = cut < 0 ? prefab.transform : prefab.transform.Find(part[0].Substring(0, cut));
				if (part.Length > 1)
					foreach (string type in part[1].Split(' ', StringSplitOptions.RemoveEmptyEntries))
						child.AddComponent(typeof(Resources).Assembly.GetType(type));
			}
			loaded[name] = prefab;
			return prefab;
		}
	}

	// The bridge to Java: a Java class is the C# class of the same full name in stubs/.
	public class AndroidJavaObject : IDisposable {
		internal object target;
		internal Type type;

		internal AndroidJavaObject(object target, Type type) {
			this.target = target;
			this.type = type;
		}

		public void Call(string method, params object[] args) { Invoke(method, args); }

		public T Call<T>(string method, params object[] args) { return Wrap<T>(Invoke(method, args)); }

		object Invoke(string method, object[] args) {
			foreach (MethodInfo m in type.GetMethods())
				if (m.Name == method && m.GetParameters().Length == args.Length)
					return m.Invoke(target, args);
			throw new MissingMethodException(type.FullName, method);
		}

		// An object result comes back wrapped.
		internal static T Wrap<T>(object result) {
			if (typeof(T) == typeof(AndroidJavaObject) && result != null)
				return (T)(object)new AndroidJavaObject(result, result.GetType());
			return (T)result;
		}

		public IntPtr GetRawObject() { return AndroidJNI.Ref(target); }

		/// <summary>
		/// Releases nothing here; Unity's Dispose frees the Java reference.
		/// </summary>
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass(string name) : base(null, typeof(AndroidJavaClass).Assembly.GetType(name, true)) { }

		public T GetStatic<T>(string field) { return Wrap<T>(type.GetField(field).GetValue(null)); }

		public T CallStatic<T>(string method, params object[] args) { return Call<T>(method, args); }
	}

	public struct jvalue {
		public int i;
		public IntPtr l;
	}

	// JNI over a table of handles; IntPtr.Zero is Java's null. As under checked JNI, DeleteLocalRef
	// aborts on anything but a live local reference: not a wrapper's own reference, nor a method ID.
	public static class AndroidJNI {
		static Dictionary<IntPtr, object> refs = new Dictionary<IntPtr, object>();
		static HashSet<IntPtr> locals = new HashSet<IntPtr>();
		static long last;

		internal static IntPtr Ref(object o) {
			if (o == null)
				return IntPtr.Zero;
			IntPtr handle = new IntPtr(++last);
			refs[handle] = o;
			return handle;
		}

		static IntPtr Local(object o) {
			IntPtr handle = Ref(o);
			locals.Add(handle);
			return handle;
		}

		public static IntPtr FindClass(string name) { return Local(typeof(AndroidJNI).Assembly.GetType(name.Replace('/', '.'), true)); }

		/// <summary>
		/// The signature is ignored and the method is found by name alone, whereas JNI matches both
		/// name and signature.
		/// </summary>
		public static IntPtr GetMethodID(IntPtr clazz, string name, string signature) { return Ref(((Type)refs[clazz]).GetMethod(name)); }

		public static IntPtr NewStringUTF(string s) { return Local(s); }

		public static string GetStringUTFChars(IntPtr s) { return s == IntPtr.Zero ? null : (string)refs[s]; }

		static object Invoke(IntPtr obj, IntPtr methodID, jvalue[] args) {
			MethodInfo m = (MethodInfo)refs[methodID];
			ParameterInfo[] ps = m.GetParameters();
			object[] values = new object[ps.Length];
			for (int k = 0; k < ps.Length; k++)
				values[k] = ps[k].ParameterType == typeof(int) ? args[k].i : (args[k].l == IntPtr.Zero ? null : refs[args[k].l]);
			return m.Invoke(refs[obj], values);
		}

		public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { return Local(Invoke(obj, methodID, args)); }

		public static int CallIntMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { return (int)Invoke(obj, methodID, args); }

		public static void DeleteLocalRef(IntPtr obj) {
			if (!locals.Remove(obj))
				throw new InvalidOperationException("JNI DeleteLocalRef called with an invalid local reference");
			refs.Remove(obj);
		}

		public static void DeleteGlobalRef(IntPtr obj) { refs.Remove(obj); }
	}
}
