// Stand-in for UnityEngine.MaterialPropertyBlock: per-renderer shader values, held and never drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// A set of shader property values applied to one renderer on top of its material.
	/// Both the old Add* names and the Set* names are present; a later value for a name replaces the earlier one.
	/// </summary>
	public sealed class MaterialPropertyBlock
	{
		internal Dictionary<int, object> values = new Dictionary<int, object>();

		public void Clear() { values.Clear(); }

		public bool isEmpty { get { return values.Count == 0; } }

		public void AddFloat(string name, float value) { values[Shader.PropertyToID(name)] = value; }
		public void AddFloat(int nameID, float value) { values[nameID] = value; }
		public void AddColor(string name, Color value) { values[Shader.PropertyToID(name)] = value; }
		public void AddColor(int nameID, Color value) { values[nameID] = value; }
		public void AddVector(string name, Vector4 value) { values[Shader.PropertyToID(name)] = value; }
		public void AddVector(int nameID, Vector4 value) { values[nameID] = value; }
		public void AddTexture(string name, Texture value) { values[Shader.PropertyToID(name)] = value; }
		public void AddTexture(int nameID, Texture value) { values[nameID] = value; }
		public void AddMatrix(string name, Matrix4x4 value) { values[Shader.PropertyToID(name)] = value; }
		public void AddMatrix(int nameID, Matrix4x4 value) { values[nameID] = value; }

		public void SetFloat(string name, float value) { AddFloat(name, value); }
		public void SetFloat(int nameID, float value) { AddFloat(nameID, value); }
		public void SetColor(string name, Color value) { AddColor(name, value); }
		public void SetColor(int nameID, Color value) { AddColor(nameID, value); }
		public void SetVector(string name, Vector4 value) { AddVector(name, value); }
		public void SetVector(int nameID, Vector4 value) { AddVector(nameID, value); }
		public void SetTexture(string name, Texture value) { AddTexture(name, value); }
		public void SetTexture(int nameID, Texture value) { AddTexture(nameID, value); }
		public void SetMatrix(string name, Matrix4x4 value) { AddMatrix(name, value); }
		public void SetMatrix(int nameID, Matrix4x4 value) { AddMatrix(nameID, value); }

		public float GetFloat(string name) { return GetFloat(Shader.PropertyToID(name)); }
		public float GetFloat(int nameID) { object v; return values.TryGetValue(nameID, out v) && v is float ? (float)v : 0f; }
		public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
		/// <summary>
		/// Only a value stored as a Color is returned, so one set with SetVector reads as
		/// default(Color), and GetVector likewise ignores a stored Color; Unity keeps colours and
		/// vectors in one kind of slot, so either getter reads either value.
		/// </summary>
		public Color GetColor(int nameID) { object v; return values.TryGetValue(nameID, out v) && v is Color ? (Color)v : default(Color); }
		public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
		public Vector4 GetVector(int nameID) { object v; return values.TryGetValue(nameID, out v) && v is Vector4 ? (Vector4)v : default(Vector4); }
		public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }
		public Texture GetTexture(int nameID) { object v; return values.TryGetValue(nameID, out v) ? v as Texture : null; }
	}
}
