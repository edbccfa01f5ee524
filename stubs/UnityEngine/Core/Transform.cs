// Stand-in for UnityEngine.Transform: position, rotation and scale in a parent/child hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Local position, rotation and scale relative to the parent. World values are composed through the parents.
	/// Setting the parent keeps the world position, rotation and (approximately) scale. Enumerating a Transform
	/// yields its direct children.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		Vector3 localPositionValue;
		Quaternion localRotationValue = Q(0f, 0f, 0f, 1f);
		Vector3 localScaleValue = new Vector3(1f, 1f, 1f);

		// ---- Local -------------------------------------------------------------------------------------

		public Vector3 localPosition
		{
			get { return localPositionValue; }
			set { localPositionValue = value; }
		}

		public Quaternion localRotation
		{
			get { return localRotationValue; }
			set { localRotationValue = Normalize(value); }
		}

		public Vector3 localScale
		{
			get { return localScaleValue; }
			set { localScaleValue = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return localRotationValue.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		// ---- World -------------------------------------------------------------------------------------

		public Vector3 position
		{
			get { return parentTransform == null ? localPositionValue : parentTransform.TransformPoint(localPositionValue); }
			set { localPositionValue = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotationValue : Mul(parentTransform.rotation, localRotationValue); }
			set { localRotation = parentTransform == null ? value : Mul(Inverse(parentTransform.rotation), value); }
		}

		/// <summary>Approximate world scale: the product of the local scales up the hierarchy.</summary>
		internal Vector3 LossyScale
		{
			get
			{
				Vector3 s = localScaleValue;
				for (Transform p = parentTransform; p != null; p = p.parentTransform)
					s = new Vector3(s.x * p.localScaleValue.x, s.y * p.localScaleValue.y, s.z * p.localScaleValue.z);
				return s;
			}
		}

		public Vector3 forward { get { return Rotate(rotation, new Vector3(0f, 0f, 1f)); } }
		public Vector3 up { get { return Rotate(rotation, new Vector3(0f, 1f, 0f)); } }
		public Vector3 right { get { return Rotate(rotation, new Vector3(1f, 0f, 0f)); } }

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = localPositionValue + Rotate(localRotationValue, Vector3.Scale(localScaleValue, point));
			return parentTransform == null ? p : parentTransform.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 p = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
			p = Rotate(Inverse(localRotationValue), p - localPositionValue);
			return new Vector3(SafeDiv(p.x, localScaleValue.x), SafeDiv(p.y, localScaleValue.y), SafeDiv(p.z, localScaleValue.z));
		}

		internal Vector3 TransformDirection(Vector3 direction)
		{
			return Rotate(rotation, direction);
		}

		// ---- Movement ----------------------------------------------------------------------------------

		public void Translate(Vector3 translation)
		{
			position = position + TransformDirection(translation);
		}

		/// <summary>Rotates by Euler angles (degrees) about the local axes.</summary>
		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			localRotation = Mul(localRotationValue, Quaternion.Euler(xAngle, yAngle, zAngle));
		}

		/// <summary>Rotates by angle (degrees) about a local axis.</summary>
		public void Rotate(Vector3 axis, float angle)
		{
			localRotation = Mul(localRotationValue, Quaternion.AngleAxis(angle, axis));
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + Rotate(q, position - point);
			rotation = Mul(q, rotation);
		}

		public void LookAt(Transform target)
		{
			if (target != null)
				LookAt(target.position);
		}

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 dir = worldPosition - position;
			if (dir.x * dir.x + dir.y * dir.y + dir.z * dir.z < 1e-12f)
				return;
			rotation = Quaternion.LookRotation(dir, new Vector3(0f, 1f, 0f));
		}

		// ---- Matrices ----------------------------------------------------------------------------------

		public Matrix4x4 localToWorldMatrix
		{
			get { return ToMatrix(LocalToWorld()); }
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return ToMatrix(WorldToLocal()); }
		}

		float[] LocalToWorld()
		{
			float[] m = Trs(localPositionValue, localRotationValue, localScaleValue);
			return parentTransform == null ? m : MatMul(parentTransform.LocalToWorld(), m);
		}

		float[] WorldToLocal()
		{
			// (T R S)^-1 = S^-1 R^-1 T^-1
			Quaternion inv = Inverse(localRotationValue);
			Vector3 invScale = new Vector3(SafeDiv(1f, localScaleValue.x), SafeDiv(1f, localScaleValue.y), SafeDiv(1f, localScaleValue.z));
			float[] s = Trs(new Vector3(0f, 0f, 0f), Q(0f, 0f, 0f, 1f), invScale);
			float[] r = Trs(new Vector3(0f, 0f, 0f), inv, new Vector3(1f, 1f, 1f));
			float[] t = Trs(-localPositionValue, Q(0f, 0f, 0f, 1f), new Vector3(1f, 1f, 1f));
			float[] m = MatMul(s, MatMul(r, t));
			return parentTransform == null ? m : MatMul(m, parentTransform.WorldToLocal());
		}

		// ---- Hierarchy ---------------------------------------------------------------------------------

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParentKeepWorld(value); }
		}

		void SetParentKeepWorld(Transform newParent)
		{
			if (newParent == (object)parentTransform)
				return;
			if (newParent != null && (newParent.isDestroyed || newParent.IsChildOfOrSelf(this)))
			{
				Debug.LogError("Cannot make '" + name + "' a child of itself or of one of its children.");
				return;
			}
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = LossyScale;

			if (parentTransform != null)
				parentTransform.children.Remove(this);
			parentTransform = newParent;
			if (newParent != null)
				newParent.children.Add(this);

			position = worldPosition;
			rotation = worldRotation;
			if (newParent != null)
			{
				Vector3 ps = newParent.LossyScale;
				localScaleValue = new Vector3(SafeDiv(worldScale.x, ps.x), SafeDiv(worldScale.y, ps.y), SafeDiv(worldScale.z, ps.z));
			}
			else
				localScaleValue = worldScale;

			if (gameObjectRef != null)
				gameObjectRef.RefreshHierarchy();
		}

		/// <summary>Puts this transform under a parent keeping its local values (used when cloning hierarchies).</summary>
		internal void SetParentKeepLocal(Transform newParent)
		{
			if (parentTransform != null)
				parentTransform.children.Remove(this);
			parentTransform = newParent;
			if (newParent != null)
				newParent.children.Add(this);
		}

		internal void DetachFromParent()
		{
			if (parentTransform != null)
				parentTransform.children.Remove(this);
			parentTransform = null;
		}

		bool IsChildOfOrSelf(Transform other)
		{
			for (Transform t = this; t != null; t = t.parentTransform)
				if (t == (object)other)
					return true;
			return false;
		}

		/// <summary>Finds a direct child by name; a name with '/' is a path down the hierarchy.</summary>
		public Transform Find(string name)
		{
			if (name == null)
				return null;
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in current.children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
					return null;
				current = next;
			}
			return current;
		}

		/// <summary>
		/// The loop runs over a copy of the child list taken when it starts, so children that are
		/// reparented or detached inside the loop are still visited. Unity's enumerator reads the
		/// live children by index, so such changes can skip a child.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}

		// ---- Maths on raw components (kept here so the hierarchy does not depend on optional operators) ----

		static Quaternion Q(float x, float y, float z, float w)
		{
			Quaternion q = default(Quaternion);
			q.x = x;
			q.y = y;
			q.z = z;
			q.w = w;
			return q;
		}

		internal static Quaternion Mul(Quaternion a, Quaternion b)
		{
			return Q(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		internal static Quaternion Inverse(Quaternion q)
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			if (n <= 0f)
				return Q(0f, 0f, 0f, 1f);
			return Q(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		static Quaternion Normalize(Quaternion q)
		{
			float n = (float)System.Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			if (n < 1e-12f)
				return Q(0f, 0f, 0f, 1f);
			if (System.Math.Abs(n - 1f) < 1e-6f)
				return q;
			return Q(q.x / n, q.y / n, q.z / n, q.w / n);
		}

		internal static Vector3 Rotate(Quaternion q, Vector3 v)
		{
			float x = q.x * 2f, y = q.y * 2f, z = q.z * 2f;
			float xx = q.x * x, yy = q.y * y, zz = q.z * z;
			float xy = q.x * y, xz = q.x * z, yz = q.y * z;
			float wx = q.w * x, wy = q.w * y, wz = q.w * z;
			return new Vector3(
				(1f - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
				(xy + wz) * v.x + (1f - (xx + zz)) * v.y + (yz - wx) * v.z,
				(xz - wy) * v.x + (yz + wx) * v.y + (1f - (xx + yy)) * v.z);
		}

		static float SafeDiv(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		/// <summary>Row-major 4x4 for translate * rotate * scale.</summary>
		static float[] Trs(Vector3 t, Quaternion r, Vector3 s)
		{
			Vector3 cx = Rotate(r, new Vector3(s.x, 0f, 0f));
			Vector3 cy = Rotate(r, new Vector3(0f, s.y, 0f));
			Vector3 cz = Rotate(r, new Vector3(0f, 0f, s.z));
			return new float[]
			{
				cx.x, cy.x, cz.x, t.x,
				cx.y, cy.y, cz.y, t.y,
				cx.z, cy.z, cz.z, t.z,
				0f, 0f, 0f, 1f,
			};
		}

		static float[] MatMul(float[] a, float[] b)
		{
			float[] m = new float[16];
			for (int r = 0; r < 4; r++)
				for (int c = 0; c < 4; c++)
					m[r * 4 + c] = a[r * 4] * b[c] + a[r * 4 + 1] * b[4 + c] + a[r * 4 + 2] * b[8 + c] + a[r * 4 + 3] * b[12 + c];
			return m;
		}

		static Matrix4x4 ToMatrix(float[] m)
		{
			Matrix4x4 r = default(Matrix4x4);
			r.m00 = m[0]; r.m01 = m[1]; r.m02 = m[2]; r.m03 = m[3];
			r.m10 = m[4]; r.m11 = m[5]; r.m12 = m[6]; r.m13 = m[7];
			r.m20 = m[8]; r.m21 = m[9]; r.m22 = m[10]; r.m23 = m[11];
			r.m30 = m[12]; r.m31 = m[13]; r.m32 = m[14]; r.m33 = m[15];
			return r;
		}

		// ---- Cloning support -------------------------------------------------------------------------

		internal void CopyLocalFrom(Transform other)
		{
			localPositionValue = other.localPositionValue;
			localRotationValue = other.localRotationValue;
			localScaleValue = other.localScaleValue;
		}
	}
}
