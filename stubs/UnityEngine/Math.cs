// Stand-in for the engine's math value types (Vector2, Vector3, Quaternion, Mathf, Color, Rect,
// Matrix4x4, Random). Left-handed: X right, Y up, Z forward; angles in degrees.
using System;
using System.Globalization;

namespace UnityEngine {
	public struct Vector2 {
		public float x;
		public float y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator *(Vector2 a, float f) { return new Vector2(a.x * f, a.y * f); }

		public static bool operator ==(Vector2 a, Vector2 b) {
			float dx = a.x - b.x, dy = a.y - b.y;
			return dx * dx + dy * dy < 1e-10f;
		}

		public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }

		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }

		public override bool Equals(object o) {
			return o is Vector2 v && x.Equals(v.x) && y.Equals(v.y);
		}

		public override int GetHashCode() { return HashCode.Combine(x, y); }

		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y);
		}
	}

	public struct Vector3 {
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Vector3(float x, float y) : this(x, y, 0f) {
		}

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
		public static Vector3 back { get { return new Vector3(0f, 0f, -1f); } }
		public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
		public static Vector3 left { get { return new Vector3(-1f, 0f, 0f); } }

		public float this[int i] {
			get {
				switch (i) {
				case 0: return x;
				case 1: return y;
				case 2: return z;
				default: throw new IndexOutOfRangeException("Invalid Vector3 index");
				}
			}
			set {
				switch (i) {
				case 0: x = value; break;
				case 1: y = value; break;
				case 2: z = value; break;
				default: throw new IndexOutOfRangeException("Invalid Vector3 index");
				}
			}
		}

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

		public Vector3 normalized {
			get {
				float m = magnitude;
				return m > 1e-5f ? new Vector3(x / m, y / m, z / m) : zero;
			}
		}

		public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
		public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }

		public static Vector3 Cross(Vector3 a, Vector3 b) {
			return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) {
			t = Mathf.Clamp01(t);
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		public static Vector3 Slerp(Vector3 a, Vector3 b, float t) {
			t = Mathf.Clamp01(t);
			float ma = a.magnitude, mb = b.magnitude;
			if (ma < 1e-6f || mb < 1e-6f)
				return Lerp(a, b, t);
			Vector3 da = a / ma, db = b / mb;
			float dot = Mathf.Clamp(Dot(da, db), -1f, 1f);
			float angle = (float)Math.Acos(dot) * Mathf.Rad2Deg;
			if (angle < 1e-3f)
				return Lerp(a, b, t);
			Vector3 axis = Cross(da, db);
			if (axis.sqrMagnitude < 1e-12f) {
				// opposite directions: turn about any axis perpendicular to a
				axis = Cross(da, Math.Abs(da.x) < 0.9f ? right : up);
			}
			Vector3 dir = Quaternion.AngleAxis(angle * t, axis) * da;
			return dir * (ma + (mb - ma) * t);
		}

		public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float f) { return new Vector3(a.x * f, a.y * f, a.z * f); }
		public static Vector3 operator *(float f, Vector3 a) { return new Vector3(a.x * f, a.y * f, a.z * f); }
		public static Vector3 operator /(Vector3 a, float f) { return new Vector3(a.x / f, a.y / f, a.z / f); }

		public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 1e-10f; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

		public override bool Equals(object o) {
			return o is Vector3 v && x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z);
		}

		public override int GetHashCode() { return HashCode.Combine(x, y, z); }

		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}
	}

	public struct Quaternion {
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w) {
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public static Quaternion AngleAxis(float angle, Vector3 axis) {
			Vector3 n = axis.normalized;
			if (n.sqrMagnitude == 0f)
				return identity;
			double half = angle * Mathf.Deg2Rad * 0.5;
			float s = (float)Math.Sin(half);
			return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
		}

		// Z first, then X, then Y.
		public static Quaternion Euler(float x, float y, float z) {
			return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
		}

		public static Quaternion Euler(Vector3 e) { return Euler(e.x, e.y, e.z); }

		public Vector3 eulerAngles {
			get {
				double n = Math.Sqrt((double)x * x + (double)y * y + (double)z * z + (double)w * w);
				if (n == 0)
					return Vector3.zero;
				double qx = x / n, qy = y / n, qz = z / n, qw = w / n;
				double m12 = 2 * (qy * qz - qw * qx);
				double m02 = 2 * (qx * qz + qw * qy);
				double m22 = 1 - 2 * (qx * qx + qy * qy);
				double m10 = 2 * (qx * qy + qw * qz);
				double m11 = 1 - 2 * (qx * qx + qz * qz);
				double ex, ey, ez;
				if (Math.Abs(m12) < 0.999999) {
					ex = Math.Asin(-m12);
					ey = Math.Atan2(m02, m22);
					ez = Math.Atan2(m10, m11);
				} else {
					// gimbal lock: z is folded into y
					double m00 = 1 - 2 * (qy * qy + qz * qz);
					double m20 = 2 * (qx * qz - qw * qy);
					ex = m12 < 0 ? Math.PI / 2 : -Math.PI / 2;
					ey = Math.Atan2(-m20, m00);
					ez = 0;
				}
				return new Vector3(Wrap360(ex), Wrap360(ey), Wrap360(ez));
			}
			set {
				this = Euler(value);
			}
		}

		static float Wrap360(double radians) {
			double d = radians * (180.0 / Math.PI);
			d -= Math.Floor(d / 360.0) * 360.0;
			float f = (float)d;
			if (f >= 360f)
				f -= 360f;
			return f;
		}

		public static Quaternion LookRotation(Vector3 forward) { return LookRotation(forward, Vector3.up); }

		public static Quaternion LookRotation(Vector3 forward, Vector3 up) {
			Vector3 fz = forward.normalized;
			// A zero forward vector gives identity silently, where Unity also logs a message that
			// the viewing vector is zero.
			if (fz.sqrMagnitude == 0f)
				return identity;
			Vector3 fx = Vector3.Cross(up, fz);
			if (fx.sqrMagnitude < 1e-12f)
				return FromToRotation(Vector3.forward, fz);
			fx = fx.normalized;
			Vector3 fy = Vector3.Cross(fz, fx);
			return FromAxes(fx, fy, fz);
		}

		// Rotation whose matrix has columns ax, ay, az.
		static Quaternion FromAxes(Vector3 ax, Vector3 ay, Vector3 az) {
			double m00 = ax.x, m10 = ax.y, m20 = ax.z;
			double m01 = ay.x, m11 = ay.y, m21 = ay.z;
			double m02 = az.x, m12 = az.y, m22 = az.z;
			double trace = m00 + m11 + m22;
			double qx, qy, qz, qw;
			if (trace > 0) {
				double s = Math.Sqrt(trace + 1) * 2;
				qw = s / 4;
				qx = (m21 - m12) / s;
				qy = (m02 - m20) / s;
				qz = (m10 - m01) / s;
			} else if (m00 > m11 && m00 > m22) {
				double s = Math.Sqrt(1 + m00 - m11 - m22) * 2;
				qw = (m21 - m12) / s;
				qx = s / 4;
				qy = (m01 + m10) / s;
				qz = (m02 + m20) / s;
			} else if (m11 > m22) {
				double s = Math.Sqrt(1 + m11 - m00 - m22) * 2;
				qw = (m02 - m20) / s;
				qx = (m01 + m10) / s;
				qy = s / 4;
				qz = (m12 + m21) / s;
			} else {
				double s = Math.Sqrt(1 + m22 - m00 - m11) * 2;
				qw = (m10 - m01) / s;
				qx = (m02 + m20) / s;
				qy = (m12 + m21) / s;
				qz = s / 4;
			}
			return Normalize(new Quaternion((float)qx, (float)qy, (float)qz, (float)qw));
		}

		static Quaternion Normalize(Quaternion q) {
			float n = (float)Math.Sqrt(Dot(q, q));
			if (n < 1e-12f)
				return identity;
			return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
		}

		public static Quaternion FromToRotation(Vector3 from, Vector3 to) {
			Vector3 a = from.normalized, b = to.normalized;
			if (a.sqrMagnitude == 0f || b.sqrMagnitude == 0f)
				return identity;
			float dot = Mathf.Clamp(Vector3.Dot(a, b), -1f, 1f);
			Vector3 axis = Vector3.Cross(a, b);
			if (axis.sqrMagnitude < 1e-12f) {
				if (dot > 0f)
					return identity;
				axis = Vector3.Cross(a, Math.Abs(a.x) < 0.9f ? Vector3.right : Vector3.up);
			}
			return AngleAxis((float)Math.Acos(dot) * Mathf.Rad2Deg, axis);
		}

		public static float Dot(Quaternion a, Quaternion b) {
			return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		}

		public static Quaternion Inverse(Quaternion q) {
			float n = Dot(q, q);
			if (n == 0f)
				return q;
			return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		public static float Angle(Quaternion a, Quaternion b) {
			float d = Math.Abs(Dot(Normalize(a), Normalize(b)));
			if (d > 1f)
				d = 1f;
			return (float)Math.Acos(d) * 2f * Mathf.Rad2Deg;
		}

		public static Quaternion Lerp(Quaternion a, Quaternion b, float t) {
			t = Mathf.Clamp01(t);
			if (Dot(a, b) < 0f)
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			return Normalize(new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t,
				a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t));
		}

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t) {
			t = Mathf.Clamp01(t);
			a = Normalize(a);
			b = Normalize(b);
			double d = Dot(a, b);
			if (d < 0) {
				d = -d;
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			}
			if (d > 0.9995)
				return Lerp(a, b, t);
			double theta = Math.Acos(d);
			double sin = Math.Sin(theta);
			float wa = (float)(Math.Sin((1 - t) * theta) / sin);
			float wb = (float)(Math.Sin(t * theta) / sin);
			return Normalize(new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb,
				a.z * wa + b.z * wb, a.w * wa + b.w * wb));
		}

		// a * b applies b first, then a.
		public static Quaternion operator *(Quaternion a, Quaternion b) {
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v) {
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = Vector3.Cross(u, v) * 2f;
			return v + t * q.w + Vector3.Cross(u, t);
		}

		/// <summary>
		/// This compares the absolute dot product, so q and -q are equal here; Unity's operator
		/// uses the signed dot product, so they are not.
		/// </summary>
		public static bool operator ==(Quaternion a, Quaternion b) { return Math.Abs(Dot(a, b)) > 0.999999f; }
		public static bool operator !=(Quaternion a, Quaternion b) { return !(a == b); }

		public override bool Equals(object o) {
			return o is Quaternion q && x.Equals(q.x) && y.Equals(q.y) && z.Equals(q.z) && w.Equals(q.w);
		}

		public override int GetHashCode() { return HashCode.Combine(x, y, z, w); }

		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
		}
	}

	public static class Mathf {
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = (float)(Math.PI / 180.0);
		public const float Rad2Deg = (float)(180.0 / Math.PI);
		public const float Epsilon = float.Epsilon;

		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int i) { return Math.Abs(i); }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }

		public static float Clamp(float v, float min, float max) {
			if (v < min)
				return min;
			if (v > max)
				return max;
			return v;
		}

		public static int Clamp(int v, int min, int max) {
			if (v < min)
				return min;
			if (v > max)
				return max;
			return v;
		}

		public static float Clamp01(float v) { return Clamp(v, 0f, 1f); }

		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }

		public static float Repeat(float t, float length) {
			return Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);
		}

		public static float DeltaAngle(float current, float target) {
			float d = Repeat(target - current, 360f);
			if (d > 180f)
				d -= 360f;
			return d;
		}

		public static float LerpAngle(float a, float b, float t) {
			return a + DeltaAngle(a, b) * Clamp01(t);
		}

		public static float SmoothStep(float from, float to, float t) {
			t = Clamp01(t);
			t = -2f * t * t * t + 3f * t * t;
			return from + (to - from) * t;
		}

		// Half to even, as Math.Round does.
		public static float Round(float f) { return (float)Math.Round(f); }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		public static float Ceil(float f) { return (float)Math.Ceiling(f); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Tan(float f) { return (float)Math.Tan(f); }
		public static float Asin(float f) { return (float)Math.Asin(f); }
		public static float Acos(float f) { return (float)Math.Acos(f); }
		public static float Atan(float f) { return (float)Math.Atan(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }

	}

	public struct Color {
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b) : this(r, g, b, 1f) {
		}

		public Color(float r, float g, float b, float a) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }

		public static Color operator *(Color p, Color q) { return new Color(p.r * q.r, p.g * q.g, p.b * q.b, p.a * q.a); }
		public static Color operator *(Color p, float f) { return new Color(p.r * f, p.g * f, p.b * f, p.a * f); }

		public static bool operator ==(Color p, Color q) {
			float dr = p.r - q.r, dg = p.g - q.g, db = p.b - q.b, da = p.a - q.a;
			return dr * dr + dg * dg + db * db + da * da < 1e-10f;
		}

		public static bool operator !=(Color p, Color q) { return !(p == q); }

		public override bool Equals(object o) {
			return o is Color c && r.Equals(c.r) && g.Equals(c.g) && b.Equals(c.b) && a.Equals(c.a);
		}

		public override int GetHashCode() { return HashCode.Combine(r, g, b, a); }

		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
		}
	}

	public struct Rect {
		float m_x;
		float m_y;
		float m_width;
		float m_height;

		public Rect(float x, float y, float width, float height) {
			m_x = x;
			m_y = y;
			m_width = width;
			m_height = height;
		}

		public float x { get { return m_x; } set { m_x = value; } }
		public float y { get { return m_y; } set { m_y = value; } }
		public float width { get { return m_width; } set { m_width = value; } }
		public float height { get { return m_height; } set { m_height = value; } }

		public float xMin { get { return m_x; } }
		public float yMin { get { return m_y; } }
		public float xMax { get { return m_x + m_width; } }
		public float yMax { get { return m_y + m_height; } }

		public bool Contains(Vector2 p) {
			return p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
		}

		public bool Contains(Vector3 p) {
			return p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
		}

		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})",
				m_x, m_y, m_width, m_height);
		}
	}

	public struct Matrix4x4 {
		public float m00, m01, m02, m03;
		public float m10, m11, m12, m13;
		public float m20, m21, m22, m23;
		public float m30, m31, m32, m33;

		public static Matrix4x4 identity {
			get {
				Matrix4x4 m = new Matrix4x4();
				m.m00 = 1f;
				m.m11 = 1f;
				m.m22 = 1f;
				m.m33 = 1f;
				return m;
			}
		}

		/// <summary>
		/// The getter checks no bounds and reads element row * 4 + col, so [0, 4] returns m10,
		/// where Unity reads element row + col * 4 and throws for [0, 4].
		/// </summary>
		public float this[int row, int col] {
			get {
				switch (row * 4 + col) {
				case 0: return m00;
				case 1: return m01;
				case 2: return m02;
				case 3: return m03;
				case 4: return m10;
				case 5: return m11;
				case 6: return m12;
				case 7: return m13;
				case 8: return m20;
				case 9: return m21;
				case 10: return m22;
				case 11: return m23;
				case 12: return m30;
				case 13: return m31;
				case 14: return m32;
				case 15: return m33;
				default: throw new IndexOutOfRangeException("Invalid matrix index");
				}
			}
			set {
				if (row < 0 || row > 3 || col < 0 || col > 3)
					throw new IndexOutOfRangeException("Invalid matrix index");
				switch (row * 4 + col) {
				case 0: m00 = value; break;
				case 1: m01 = value; break;
				case 2: m02 = value; break;
				case 3: m03 = value; break;
				case 4: m10 = value; break;
				case 5: m11 = value; break;
				case 6: m12 = value; break;
				case 7: m13 = value; break;
				case 8: m20 = value; break;
				case 9: m21 = value; break;
				case 10: m22 = value; break;
				case 11: m23 = value; break;
				case 12: m30 = value; break;
				case 13: m31 = value; break;
				case 14: m32 = value; break;
				case 15: m33 = value; break;
				}
			}
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) {
			Matrix4x4 m = new Matrix4x4();
			for (int r = 0; r < 4; r++) {
				for (int c = 0; c < 4; c++) {
					float s = 0f;
					for (int k = 0; k < 4; k++)
						s += a[r, k] * b[k, c];
					m[r, c] = s;
				}
			}
			return m;
		}


		public Vector3 MultiplyPoint3x4(Vector3 p) {
			return new Vector3(
				m00 * p.x + m01 * p.y + m02 * p.z + m03,
				m10 * p.x + m11 * p.y + m12 * p.z + m13,
				m20 * p.x + m21 * p.y + m22 * p.z + m23);
		}

		// Scale first, then rotate, then translate.
		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) {
			Vector3 ax = q * new Vector3(s.x, 0f, 0f);
			Vector3 ay = q * new Vector3(0f, s.y, 0f);
			Vector3 az = q * new Vector3(0f, 0f, s.z);
			Matrix4x4 m = new Matrix4x4();
			m.m00 = ax.x; m.m01 = ay.x; m.m02 = az.x; m.m03 = pos.x;
			m.m10 = ax.y; m.m11 = ay.y; m.m12 = az.y; m.m13 = pos.y;
			m.m20 = ax.z; m.m21 = ay.z; m.m22 = az.z; m.m23 = pos.z;
			m.m33 = 1f;
			return m;
		}

		/// <summary>
		/// Elements are compared exactly, whereas Unity compares the four columns with Vector4's
		/// ==, which accepts a squared difference below 1e-10 in each column.
		/// </summary>
		public static bool operator ==(Matrix4x4 a, Matrix4x4 b) {
			for (int i = 0; i < 16; i++) {
				if (a[i / 4, i % 4] != b[i / 4, i % 4])
					return false;
			}
			return true;
		}

		public static bool operator !=(Matrix4x4 a, Matrix4x4 b) { return !(a == b); }

		public override bool Equals(object o) { return o is Matrix4x4 m && this == m; }

		public override int GetHashCode() {
			HashCode h = new HashCode();
			for (int i = 0; i < 16; i++)
				h.Add(this[i / 4, i % 4]);
			return h.ToHashCode();
		}
	}

	public static class Random {
		static int s_seed = 0;
		/// <summary>
		/// Numbers come from System.Random, so a given seed yields a different sequence from the
		/// one Unity produces for that seed.
		/// </summary>
		static System.Random s_rng = new System.Random(0);

		public static int seed {
			get { return s_seed; }
			set {
				s_seed = value;
				s_rng = new System.Random(value);
			}
		}

		// 0..1, both ends included.
		public static float value {
			get { return (float)(s_rng.Next() / (double)(int.MaxValue - 1)); }
		}

		// max is excluded.
		public static int Range(int min, int max) {
			if (max <= min)
				return min;
			return s_rng.Next(min, max);
		}

		// max is included.
		public static float Range(float min, float max) {
			return min + (max - min) * value;
		}
	}
}
