// Stand-in for the Unity engine (UnityEngine.Object, GameObject, Component, Transform, Behaviour,
// MonoBehaviour), written for this project from the calls that its scripts make; it is not Unity.
// `active` is each object's own flag, as in Unity 3: a parent's flag does not hide its children.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		internal bool m_bDestroyed;
		private string m_sName = string.Empty;

		public virtual string name { get { return m_sName; } set { m_sName = value; } }

		/*! A destroyed object compares equal to null, as in Unity */
		public static bool operator ==(Object a, Object b)
		{
			bool bNullA = ReferenceEquals(a, null) || a.m_bDestroyed;
			bool bNullB = ReferenceEquals(b, null) || b.m_bDestroyed;
			return bNullA || bNullB ? bNullA && bNullB : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static Object Instantiate(Object original) { return Engine.Instantiate(original); }

		public static void Destroy(Object obj) { Engine.Destroy(obj); }

		/*! The stand-in only loads scenes additively: nothing is unloaded */
		public static void DontDestroyOnLoad(Object target) { }

		public static Object[] FindObjectsOfType(Type type) { return Engine.FindObjectsOfType(type); }

		internal virtual Object CloneAsset() { return (Object)MemberwiseClone(); }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_bPrefab;
		private bool m_bActive;

		public GameObject() : this("New Game Object") { }

		public GameObject(string sName)
		{
			name = sName;
			active = true;
			transform = new Transform();
			Attach(transform);
			Engine.Register(this);
		}

		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }
		/*! Awake waits until the object is first active, as in Unity */
		public bool active
		{
			get { return m_bActive; }
			set
			{
				m_bActive = value;
				if (value)
					foreach (Component component in m_components.ToArray())
						Engine.Awake(component);
			}
		}
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		public void SetActiveRecursively(bool bState)
		{
			active = bState;
			foreach (Transform child in transform.m_children.ToArray())
				child.gameObject.SetActiveRecursively(bState);
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(required.m_Type0) == null)
					AddComponent(required.m_Type0);
			Component component = (Component)Activator.CreateInstance(type, true);
			Attach(component);
			Engine.Awake(component);
			return component;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			return m_components.Find(c => type.IsInstanceOfType(c));
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public T GetComponentInChildren<T>() where T : Component
		{
			T[] found = GetComponentsInChildren<T>(false);
			return found.Length > 0 ? found[0] : null;
		}

		/*! Depth first, this object included; inactive objects only when asked */
		public T[] GetComponentsInChildren<T>(bool bIncludeInactive = false) where T : Component
		{
			List<T> found = new List<T>();
			Collect(this, bIncludeInactive, found);
			return found.ToArray();
		}

		/// <summary>
		/// Matches the whole name only, while Unity's GameObject.Find also accepts a path of names
		/// joined by slashes.
		/// </summary>
		public static GameObject Find(string sName)
		{
			foreach (GameObject go in Engine.Objects)
				if (go.active && go.name == sName)
					return go;
			return null;
		}

		internal void Attach(Component component)
		{
			component.m_gameObject = this;
			m_components.Add(component);
		}

		private static void Collect<T>(GameObject go, bool bIncludeInactive, List<T> found) where T : Component
		{
			if (go.active || bIncludeInactive)
				foreach (Component c in go.m_components)
					if (c is T)
						found.Add((T)c);
			foreach (Transform child in go.transform.m_children)
				Collect(child.gameObject, bIncludeInactive, found);
		}
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }
		public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
		public Renderer renderer { get { return m_gameObject.renderer; } }
		public AudioSource audio { get { return m_gameObject.audio; } }

		public T GetComponent<T>() where T : Component { return m_gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() where T : Component { return m_gameObject.GetComponentInChildren<T>(); }

		public T[] GetComponentsInChildren<T>(bool bIncludeInactive = false) where T : Component
		{
			return m_gameObject.GetComponentsInChildren<T>(bIncludeInactive);
		}
	}

	public sealed class Transform : Component
	{
		internal readonly List<Transform> m_children = new List<Transform>();
		private Transform m_parent;

		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;
		public Quaternion localRotation { get; set; } = Quaternion.identity;

		/*! Reparenting keeps the local position, rotation and scale */
		public Transform parent
		{
			get { return m_parent; }
			// Unity's parent setter keeps the world position, rotation and scale and changes the
			// local values to match. Here the local values stay as they are, so the object moves
			// along with its new parent.
			set
			{
				if (m_parent != null)
					m_parent.m_children.Remove(this);
				m_parent = value;
				if (value != null)
					value.m_children.Add(this);
			}
		}

		public Vector3 position
		{
			get { return m_parent == null ? localPosition : m_parent.TransformPoint(localPosition); }
			set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_parent == null ? localRotation : m_parent.rotation * localRotation; }
			set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		/// <summary>
		/// Searches direct children for an exact name match only, while Unity's Transform.Find also
		/// follows slash-separated paths down the hierarchy.
		/// </summary>
		public Transform Find(string sName)
		{
			return m_children.Find(child => child.name == sName);
		}

		public Vector3 TransformPoint(Vector3 v)
		{
			v = localRotation * Vector3.Scale(localScale, v) + localPosition;
			return m_parent == null ? v : m_parent.TransformPoint(v);
		}

		public Vector3 InverseTransformPoint(Vector3 v)
		{
			if (m_parent != null)
				v = m_parent.InverseTransformPoint(v);
			v = Quaternion.Inverse(localRotation) * (v - localPosition);
			return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
		}
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// A plain flag here: setting it calls no OnEnable or OnDisable, unlike Unity's Behaviour.
		/// </summary>
		public bool enabled { get; set; } = true;
	}

	/*! Engine calls Awake, Start, Update and OnDestroy by name, as Unity does */
	public class MonoBehaviour : Behaviour
	{
		internal bool m_bStarted;
		internal bool m_bAwake;

		public void StartCoroutine(string sMethodName, object value) { Engine.StartCoroutine(this, sMethodName, value); }
		public void StopCoroutine(string sMethodName) { Engine.StopCoroutine(this, sMethodName); }
		public void Invoke(string sMethodName, float fDelay) { Engine.Invoke(this, sMethodName, fDelay); }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string sMenuName) { }
	}

	/*! Marks a non-public field that Instantiate copies, as Unity serializes it */
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }
}
