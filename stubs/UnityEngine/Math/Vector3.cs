// Stand-in for UnityEngine.Vector3: a 3D vector with the engine's approximate equality and normalisation rules.
using System;
using System.Globalization;

namespace UnityEngine
{
	/// <summary>
	/// Three-component float vector. == is approximate (squared distance below 1e-10); normalized gives zero for
	/// magnitudes at or below 1e-5.
	/// </summary>
	[Serializable]
	public struct Vector3 : IEquatable<Vector3>
	{
		internal const float kEpsilon = 1E-05f;
		internal const float kEpsilonNormalSqrt = 1E-15f;

		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Vector3(float x, float y)
		{
			this.x = x;
			this.y = y;
			this.z = 0f;
		}

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 down { get { return new Vector3(0f, -1f, 0f); } }
		public static Vector3 back { get { return new Vector3(0f, 0f, -1f); } }
		/// <summary>
		/// Unlike Unity, where they are public, forward and right are internal in this stub, as are
		/// the two epsilon constants above and the indexer, magnitude, sqrMagnitude, Min and Max
		/// below, so code outside this assembly cannot reach them.
		/// </summary>
		internal static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
		internal static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }

		internal float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return x;
					case 1: return y;
					case 2: return z;
					default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: x = value; break;
					case 1: y = value; break;
					case 2: z = value; break;
					default: throw new IndexOutOfRangeException("Invalid Vector3 index!");
				}
			}
		}

		internal float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
		internal float sqrMagnitude { get { return x * x + y * y + z * z; } }

		public Vector3 normalized
		{
			get
			{
				float mag = magnitude;
				if (mag > kEpsilon) return this / mag;
				return zero;
			}
		}

		public static float Distance(Vector3 a, Vector3 b)
		{
			float dx = a.x - b.x;
			float dy = a.y - b.y;
			float dz = a.z - b.z;
			return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
		}

		public static float Dot(Vector3 lhs, Vector3 rhs)
		{
			return lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z;
		}

		public static Vector3 Cross(Vector3 lhs, Vector3 rhs)
		{
			return new Vector3(lhs.y * rhs.z - lhs.z * rhs.y, lhs.z * rhs.x - lhs.x * rhs.z, lhs.x * rhs.y - lhs.y * rhs.x);
		}

		public static Vector3 Scale(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		internal static Vector3 Min(Vector3 a, Vector3 b)
		{
			return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
		}

		internal static Vector3 Max(Vector3 a, Vector3 b)
		{
			return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		/// <summary>
		/// Turns the direction by the fraction t of the angle between a and b, and interpolates the length linearly.
		/// </summary>
		public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp01(t);
			float lenA = a.magnitude;
			float lenB = b.magnitude;
			if (lenA < kEpsilon || lenB < kEpsilon)
			{
				return Lerp(a, b, t);
			}
			Vector3 dirA = a / lenA;
			Vector3 dirB = b / lenB;
			float length = lenA + (lenB - lenA) * t;
			float dot = Mathf.Clamp(Dot(dirA, dirB), -1f, 1f);
			float angle = (float)Math.Acos(dot);
			if (angle < 1E-05f)
			{
				return Lerp(a, b, t);
			}
			Vector3 axis = Cross(dirA, dirB);
			if (axis.sqrMagnitude < 1E-10f)
			{
				// Opposite directions: any axis at right angles to a will do.
				axis = Cross(dirA, Math.Abs(dirA.x) < 0.9f ? right : up);
			}
			Vector3 dir = Quaternion.AngleAxis(angle * t * Mathf.Rad2Deg, axis) * dirA;
			return dir * length;
		}

		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
		{
			Vector3 delta = target - current;
			float sqrDist = delta.sqrMagnitude;
			if (sqrDist == 0f || (maxDistanceDelta >= 0f && sqrDist <= maxDistanceDelta * maxDistanceDelta))
			{
				return target;
			}
			float dist = (float)Math.Sqrt(sqrDist);
			return current + delta / dist * maxDistanceDelta;
		}

		public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime)
		{
			return SmoothDamp(current, target, ref currentVelocity, smoothTime, Mathf.Infinity, Time.deltaTime);
		}

		public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed)
		{
			return SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, Time.deltaTime);
		}

		internal static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
		{
			// Critically damped spring (see Mathf.SmoothDamp), with the change clamped by length.
			smoothTime = Math.Max(0.0001f, smoothTime);
			float omega = 2f / smoothTime;
			float x = omega * deltaTime;
			float decay = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
			Vector3 change = current - target;
			Vector3 goal = target;
			float maxChange = maxSpeed * smoothTime;
			float sqrLen = change.sqrMagnitude;
			if (sqrLen > maxChange * maxChange)
			{
				change = change / (float)Math.Sqrt(sqrLen) * maxChange;
			}
			target = current - change;
			Vector3 temp = (currentVelocity + change * omega) * deltaTime;
			currentVelocity = (currentVelocity - temp * omega) * decay;
			Vector3 result = target + (change + temp) * decay;
			// Never overshoot the goal.
			if (Dot(goal - current, result - goal) > 0f)
			{
				result = goal;
				currentVelocity = deltaTime > 0f ? (result - goal) / deltaTime : zero;
			}
			return result;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator *(float d, Vector3 a) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

		public static bool operator ==(Vector3 lhs, Vector3 rhs)
		{
			float dx = lhs.x - rhs.x;
			float dy = lhs.y - rhs.y;
			float dz = lhs.z - rhs.z;
			return dx * dx + dy * dy + dz * dz < kEpsilon * kEpsilon;
		}

		public static bool operator !=(Vector3 lhs, Vector3 rhs)
		{
			return !(lhs == rhs);
		}

		public bool Equals(Vector3 other)
		{
			return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
		}

		public override bool Equals(object other)
		{
			return other is Vector3 v && Equals(v);
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}
	}
}
