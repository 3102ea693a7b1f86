/*
 * Stands in for the Unity engine's value types: vectors, rotations, rects and rays, with the
 * engine's conventions (y up, forward is +z, angles in degrees). System.Numerics does the math.
 */
using N = System.Numerics;

namespace UnityEngine {
	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		internal Vector3(N.Vector3 v) : this(v.X, v.Y, v.Z) { }
		internal N.Vector3 n { get { return new N.Vector3(x, y, z); } }

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public static Vector3 up { get { return new Vector3(0, 1, 0); } }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
		public float magnitude { get { return n.Length(); } }

		public void Normalize() {
			float m = magnitude;
			this = m > 1e-5f ? this * (1 / m) : zero;
		}
		/// <summary>
		/// Only vector times float is defined here. Unity also defines float times vector and
		/// division by a float, so 2 * v or v / 2 does not compile against this stub.
		/// </summary>
		internal static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.n * b.n); }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.n + b.n); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.n - b.n); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.n * d); }
	}

	public struct Quaternion {
		public float x, y, z, w;
		internal Quaternion(N.Quaternion q) { x = q.X; y = q.Y; z = q.Z; w = q.W; }
		internal N.Quaternion n { get { return new N.Quaternion(x, y, z, w); } }

		public static Quaternion identity { get { return new Quaternion(N.Quaternion.Identity); } }
		internal static Quaternion Inverse(Quaternion q) { return new Quaternion(N.Quaternion.Inverse(q.n)); }

		public static Quaternion AngleAxis(float angle, Vector3 axis) {
			return new Quaternion(N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(axis.n), angle * (float)System.Math.PI / 180));
		}

		// The shortest rotation that turns from toward to; a zero vector gives identity.
		public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection) {
			fromDirection.Normalize();
			toDirection.Normalize();
			N.Vector3 f = fromDirection.n, t = toDirection.n;
			float d = N.Vector3.Dot(f, t);
			if (d < -0.99999f) {
				N.Vector3 axis = N.Vector3.Cross(f, N.Vector3.UnitX);
				if (axis.LengthSquared() < 1e-6f)
					axis = N.Vector3.Cross(f, N.Vector3.UnitY);
				return AngleAxis(180, new Vector3(axis));
			}
			N.Vector3 c = N.Vector3.Cross(f, t);
			return new Quaternion(N.Quaternion.Normalize(new N.Quaternion(c, 1 + d)));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b) { return new Quaternion(a.n * b.n); }
		public static Vector3 operator *(Quaternion q, Vector3 v) { return new Vector3(N.Vector3.Transform(v.n, q.n)); }
	}

	public struct Rect {
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public Vector2 position { get { return new Vector2(x, y); } }
		internal bool Contains(float px, float py) { return px >= x && px < x + width && py >= y && py < y + height; }
	}

	public struct Ray {
		public Vector3 origin, direction;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; direction.Normalize(); this.direction = direction; }
	}

	public struct RaycastHit {
		public Transform transform;
	}
}
