// Stand-in for UnityEngine.Matrix4x4: a 4x4 transform matrix (column vectors, as the engine uses them).
using System;

namespace UnityEngine
{
	/// <summary>
	/// Row-major element names mRC; points are column vectors, so TRS(p, r, s) * v scales, then rotates, then
	/// translates.
	/// </summary>
	[Serializable]
	public struct Matrix4x4
	{
		/// <summary>
		/// The elements, identity, the indexer, TRS, transpose, inverse and the Multiply methods
		/// are internal in this stub, while Unity makes all of them public.
		/// </summary>
		internal float m00, m01, m02, m03;
		internal float m10, m11, m12, m13;
		internal float m20, m21, m22, m23;
		internal float m30, m31, m32, m33;

		internal static Matrix4x4 identity
		{
			get
			{
				Matrix4x4 m = new Matrix4x4();
				m.m00 = 1f; m.m11 = 1f; m.m22 = 1f; m.m33 = 1f;
				return m;
			}
		}

		internal float this[int row, int column]
		{
			get { return GetElement(row * 4 + column); }
			set { SetElement(row * 4 + column, value); }
		}

		private float GetElement(int i)
		{
			switch (i)
			{
				case 0: return m00; case 1: return m01; case 2: return m02; case 3: return m03;
				case 4: return m10; case 5: return m11; case 6: return m12; case 7: return m13;
				case 8: return m20; case 9: return m21; case 10: return m22; case 11: return m23;
				case 12: return m30; case 13: return m31; case 14: return m32; case 15: return m33;
				default: throw new IndexOutOfRangeException("Invalid matrix index!");
			}
		}

		private void SetElement(int i, float v)
		{
			switch (i)
			{
				case 0: m00 = v; break; case 1: m01 = v; break; case 2: m02 = v; break; case 3: m03 = v; break;
				case 4: m10 = v; break; case 5: m11 = v; break; case 6: m12 = v; break; case 7: m13 = v; break;
				case 8: m20 = v; break; case 9: m21 = v; break; case 10: m22 = v; break; case 11: m23 = v; break;
				case 12: m30 = v; break; case 13: m31 = v; break; case 14: m32 = v; break; case 15: m33 = v; break;
				default: throw new IndexOutOfRangeException("Invalid matrix index!");
			}
		}

		/// <summary>
		/// Translation, rotation and scale: M * v = pos + q * Scale(s, v).
		/// </summary>
		internal static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			float xx = q.x * q.x, yy = q.y * q.y, zz = q.z * q.z;
			float xy = q.x * q.y, xz = q.x * q.z, yz = q.y * q.z;
			float wx = q.w * q.x, wy = q.w * q.y, wz = q.w * q.z;
			Matrix4x4 m = new Matrix4x4();
			m.m00 = (1f - 2f * (yy + zz)) * s.x;
			m.m10 = (2f * (xy + wz)) * s.x;
			m.m20 = (2f * (xz - wy)) * s.x;
			m.m01 = (2f * (xy - wz)) * s.y;
			m.m11 = (1f - 2f * (xx + zz)) * s.y;
			m.m21 = (2f * (yz + wx)) * s.y;
			m.m02 = (2f * (xz + wy)) * s.z;
			m.m12 = (2f * (yz - wx)) * s.z;
			m.m22 = (1f - 2f * (xx + yy)) * s.z;
			m.m03 = pos.x;
			m.m13 = pos.y;
			m.m23 = pos.z;
			m.m33 = 1f;
			return m;
		}

		internal Matrix4x4 transpose
		{
			get
			{
				Matrix4x4 r = new Matrix4x4();
				for (int i = 0; i < 4; i++)
					for (int j = 0; j < 4; j++)
						r[i, j] = this[j, i];
				return r;
			}
		}

		/// <summary>
		/// General inverse (Gauss-Jordan with partial pivoting); a singular matrix gives the zero matrix.
		/// </summary>
		internal Matrix4x4 inverse
		{
			get
			{
				double[,] a = new double[4, 8];
				for (int i = 0; i < 4; i++)
				{
					for (int j = 0; j < 4; j++) a[i, j] = this[i, j];
					a[i, 4 + i] = 1.0;
				}
				for (int col = 0; col < 4; col++)
				{
					int pivot = col;
					for (int r = col + 1; r < 4; r++)
						if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col])) pivot = r;
					if (Math.Abs(a[pivot, col]) < 1e-20) return new Matrix4x4();
					if (pivot != col)
					{
						for (int k = 0; k < 8; k++)
						{
							double t = a[col, k]; a[col, k] = a[pivot, k]; a[pivot, k] = t;
						}
					}
					double p = a[col, col];
					for (int k = 0; k < 8; k++) a[col, k] /= p;
					for (int r = 0; r < 4; r++)
					{
						if (r == col) continue;
						double f = a[r, col];
						if (f == 0.0) continue;
						for (int k = 0; k < 8; k++) a[r, k] -= f * a[col, k];
					}
				}
				Matrix4x4 inv = new Matrix4x4();
				for (int i = 0; i < 4; i++)
					for (int j = 0; j < 4; j++)
						inv[i, j] = (float)a[i, 4 + j];
				return inv;
			}
		}

		internal Vector3 MultiplyPoint(Vector3 v)
		{
			float px = m00 * v.x + m01 * v.y + m02 * v.z + m03;
			float py = m10 * v.x + m11 * v.y + m12 * v.z + m13;
			float pz = m20 * v.x + m21 * v.y + m22 * v.z + m23;
			float pw = m30 * v.x + m31 * v.y + m32 * v.z + m33;
			// The divide by w is skipped when w is 0 or 1. Unity always multiplies by 1 / w, so a
			// w of 0 gives infinite or NaN components there, while this stub returns the undivided
			// point.
			if (pw != 0f && pw != 1f)
			{
				float inv = 1f / pw;
				px *= inv; py *= inv; pz *= inv;
			}
			return new Vector3(px, py, pz);
		}

		internal Vector3 MultiplyPoint3x4(Vector3 v)
		{
			return new Vector3(
				m00 * v.x + m01 * v.y + m02 * v.z + m03,
				m10 * v.x + m11 * v.y + m12 * v.z + m13,
				m20 * v.x + m21 * v.y + m22 * v.z + m23);
		}

		internal Vector3 MultiplyVector(Vector3 v)
		{
			return new Vector3(
				m00 * v.x + m01 * v.y + m02 * v.z,
				m10 * v.x + m11 * v.y + m12 * v.z,
				m20 * v.x + m21 * v.y + m22 * v.z);
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			Matrix4x4 r = new Matrix4x4();
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					float sum = 0f;
					for (int k = 0; k < 4; k++) sum += a[i, k] * b[k, j];
					r[i, j] = sum;
				}
			}
			return r;
		}
	}
}
