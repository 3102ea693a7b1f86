/*
 * Stands in for the Unity engine's objects: game objects with their components, the transform
 * hierarchy (children follow their parent's position, rotation and scale) and Instantiate, which
 * clones a prefab with its children, components and field values into the scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public virtual string name { get; set; }

		/// <summary>
		/// Any non-null reference is true here, even after Destroy, while in Unity a destroyed
		/// object tests false.
		/// </summary>
		public static implicit operator bool(Object exists) { return exists != null; }

		// References inside the prefab are pointed at the clone's own parts.
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			var map = new Dictionary<Object, Object>();
			// The cast throws for anything but a game object. Unity's Instantiate also takes a
			// component, clones its whole object and returns the clone's matching component.
			GameObject clone = Clone((GameObject)original, map);
			foreach (Component c in map.Values.OfType<Component>().Where(c => !(c is Transform)))
				for (System.Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (f.GetValue(c) is Object o && map.ContainsKey(o))
							f.SetValue(c, map[o]);
			clone.name = original.name + "(Clone)";
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			return clone;
		}

		static GameObject Clone(GameObject original, Dictionary<Object, Object> map) {
			var clone = new GameObject(original.name);
			map[original] = clone;
			map[original.transform] = clone.transform;
			clone.transform.localPosition = original.transform.localPosition;
			clone.transform.localRotation = original.transform.localRotation;
			clone.transform.localScale = original.transform.localScale;
			foreach (Component c in original.components.Where(c => !(c is Transform))) {
				var copy = (Component)c.Copy();
				copy.gameObject = clone;
				clone.components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in original.transform)
				Clone(child.gameObject, map).transform.parent = clone.transform;
			return clone;
		}

		/// <summary>
		/// Engine.Frame takes out only game objects, so destroying a component has no effect here,
		/// unlike Unity, which removes the component.
		/// </summary>
		public static void Destroy(Object obj) { Engine.destroyed.Add(obj); }

		internal object Copy() { return MemberwiseClone(); }
	}

	public class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		public readonly Transform transform;

		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform>();
			Engine.scene.Add(this);
		}

		public static GameObject Find(string name) { return Engine.scene.FirstOrDefault(g => g.name == name); }
		public T GetComponent<T>() where T : Component { return components.OfType<T>().FirstOrDefault(); }
		public T AddComponent<T>() where T : Component, new() {
			var c = new T();
			c.gameObject = this;
			components.Add(c);
			return c;
		}
		public GUIText guiText { get { return GetComponent<GUIText>(); } }
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public GUIText guiText { get { return GetComponent<GUIText>(); } }
	}

	public class Transform : Component, IEnumerable {
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		Transform parentTransform;
		readonly List<Transform> children = new List<Transform>();

		public Transform parent {
			get { return parentTransform; }
			// Local position, rotation and scale are kept, so the world pose changes. Unity's
			// parent setter keeps the world pose instead.
			set {
				if (parentTransform) parentTransform.children.Remove(this);
				parentTransform = value;
				if (value) value.children.Add(this);
			}
		}
		public IEnumerator GetEnumerator() { return children.GetEnumerator(); }
		public Transform FindChild(string name) { return children.FirstOrDefault(c => c.name == name); }

		Vector3 Point(Vector3 local) { return position + rotation * Vector3.Scale(lossyScale, local); }
		Vector3 InversePoint(Vector3 world) {
			Vector3 p = Quaternion.Inverse(rotation) * (world - position);
			return new Vector3(p.x / lossyScale.x, p.y / lossyScale.y, p.z / lossyScale.z);
		}
		public Vector3 position {
			get { return parent ? parent.Point(localPosition) : localPosition; }
			set { localPosition = parent ? parent.InversePoint(value) : value; }
		}
		public Quaternion rotation {
			get { return parent ? parent.rotation * localRotation : localRotation; }
			set { localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value; }
		}
		internal Vector3 lossyScale { get { return parent ? Vector3.Scale(parent.lossyScale, localScale) : localScale; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public void RotateAround(Vector3 point, Vector3 axis, float angle) {
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
	}

	public class Behaviour : Component {
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;
	}

	public class GUIText : Behaviour {
		public string text;
	}

	public class Renderer : Behaviour { }
	public class Collider : Component { }

	public class Rigidbody : Component {
		public Vector3 velocity;
	}

	// Plays no sound: the stand-in has no audio device.
	public class AudioSource : Behaviour {
		public void Play() { }
	}
}
