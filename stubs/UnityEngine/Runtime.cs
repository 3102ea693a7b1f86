/*
 * Stands in for the Unity engine's runtime: the scene and its frame loop, input, the GUI buttons,
 * the camera and the raycast, with no rendering, sound or real physics. The Player fills the
 * input, runs Engine.Frame and reads the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class Engine {
		public static readonly List<GameObject> scene = new List<GameObject>();
		public static readonly List<string> buttons = new List<string>();
		public static bool quit;
		internal static readonly List<Object> destroyed = new List<Object>();

		public static List<T> Components<T>() { return scene.SelectMany(g => g.components).OfType<T>().ToList(); }

		// One frame: Start before a component's first Update, Update, the rigidbodies' motion,
		// OnGUI, and then the objects given to Destroy leave the scene.
		public static void Frame() {
			List<MonoBehaviour> behaviours = Components<MonoBehaviour>();
			foreach (MonoBehaviour b in behaviours.Where(b => !b.started)) {
				b.started = true;
				Call(b, "Start");
			}
			foreach (MonoBehaviour b in behaviours.Where(b => b.enabled))
				Call(b, "Update");
			foreach (Rigidbody r in Components<Rigidbody>())
				r.transform.position += r.velocity * Time.deltaTime;
			// OnGUI runs once for this frame's click and once more to draw, as the engine runs it
			// once for each event.
			foreach (MonoBehaviour b in behaviours.Where(b => b.enabled))
				Call(b, "OnGUI");
			Input.clicked = false;
			buttons.Clear();
			foreach (MonoBehaviour b in behaviours.Where(b => b.enabled))
				Call(b, "OnGUI");
			foreach (GameObject g in destroyed.OfType<GameObject>())
				Remove(g.transform);
			destroyed.Clear();
			Input.released = null;
			Input.scroll = 0;
		}

		static void Remove(Transform t) {
			scene.Remove(t.gameObject);
			foreach (Transform child in t)
				Remove(child);
		}

		// An exception is written to standard error and the frame goes on, as the engine logs it.
		static void Call(MonoBehaviour b, string method) {
			MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			try {
				if (m != null) m.Invoke(b, null);
			} catch (TargetInvocationException e) {
				Console.Error.WriteLine(e.InnerException);
			}
		}
	}

	public enum KeyCode { Escape, F, P, R, T, Y }

	public static class Input {
		// Pixels from the bottom-left.
		public static Vector3 mousePosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		public static KeyCode? released;
		public static bool clicked;
		public static float scroll;

		public static bool GetKeyUp(KeyCode key) { return released == key; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && clicked; }
		public static float GetAxis(string axisName) { return axisName == "Mouse ScrollWheel" ? scroll : 0; }
	}

	public static class GUI {
		public static void Box(Rect position, string text) { }

		// Rects count from the top-left; true when this frame's click lies inside.
		public static bool Button(Rect position, string text) {
			Engine.buttons.Add(text);
			return Input.clicked && position.Contains(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		}
	}

	public static class Screen {
		public const int width = 1000, height = 800;
	}

	public static class Time {
		public const float deltaTime = 0.02f;
	}

	public static class Debug {
		public static void Log(object message) { Console.Error.WriteLine(message); }
	}

	public static class Application {
		public static void Quit() { Engine.quit = true; }
	}

	public static class Random {
		static readonly System.Random generator = new System.Random();
		public static float value { get { return (float)generator.NextDouble(); } }
	}

	public class Camera : Behaviour {
		public float fieldOfView = 60;

		public static Camera main { get { return Engine.Components<Camera>().FirstOrDefault(); } }

		float tanHalf { get { return (float)Math.Tan(fieldOfView * Math.PI / 360); } }
		const float aspect = (float)Screen.width / Screen.height;

		public Ray ScreenPointToRay(Vector3 position) {
			var d = new Vector3((2 * position.x / Screen.width - 1) * tanHalf * aspect, (2 * position.y / Screen.height - 1) * tanHalf, 1);
			return new Ray(transform.position, transform.rotation * d);
		}

		// Pixels from the bottom-left, and z the depth in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3((v.x / v.z / tanHalf / aspect + 1) * Screen.width / 2, (v.y / v.z / tanHalf + 1) * Screen.height / 2, v.z);
		}
	}

	public static class Physics {
		// The nearest collider the ray crosses, a collider being the box of its object's world
		// position and world scale.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) {
			hitInfo = new RaycastHit();
			float nearest = float.MaxValue;
			var inverse = System.Numerics.Vector3.One / ray.direction.n;
			foreach (Collider c in Engine.Components<Collider>()) {
				Vector3 half = c.transform.lossyScale * 0.5f;
				var t1 = (c.transform.position - half - ray.origin).n * inverse;
				var t2 = (c.transform.position + half - ray.origin).n * inverse;
				var near = System.Numerics.Vector3.Min(t1, t2);
				var far = System.Numerics.Vector3.Max(t1, t2);
				float enter = Math.Max(near.X, Math.Max(near.Y, near.Z)), exit = Math.Min(far.X, Math.Min(far.Y, far.Z));
				if (enter <= exit && exit >= 0 && enter < nearest) {
					nearest = enter;
					hitInfo.transform = c.transform;
				}
			}
			return hitInfo.transform != null;
		}
	}
}
