// Stand-in for UnityEngine.Material: holds shader property values, keywords and render queue; draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// A material asset. Property values are kept by property id, so what is set can be read back.
	/// A new material has a white "_Color", as the default shader does.
	/// </summary>
	public class Material : Object
	{
		private Dictionary<int, object> properties = new Dictionary<int, object>();
		private HashSet<string> keywords = new HashSet<string>();
		private int queue = 2000;

		public Shader shader = new Shader();

		public Material()
		{
			properties[Shader.PropertyToID("_Color")] = new Color(1f, 1f, 1f, 1f);
		}

		/// <summary>A copy of another material's values.</summary>
		public Material(Material source)
		{
			if (source != null)
			{
				properties = new Dictionary<int, object>(source.properties);
				keywords = new HashSet<string>(source.keywords);
				queue = source.queue;
				shader = source.shader;
				name = source.name;
			}
		}

		protected internal override void OnCloned()
		{
			base.OnCloned();
			properties = new Dictionary<int, object>(properties);
			keywords = new HashSet<string>(keywords);
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public int renderQueue
		{
			get { return queue; }
			set { queue = value; }
		}

		/// <summary>
		/// Unity's HasProperty asks whether the material's shader declares the property, but here
		/// it is true only for ids that have been given a value; a material from the parameterless
		/// constructor starts with just _Color.
		/// </summary>
		public bool HasProperty(string propertyName) { return properties.ContainsKey(Shader.PropertyToID(propertyName)); }
		public bool HasProperty(int nameID) { return properties.ContainsKey(nameID); }

		public void SetFloat(string propertyName, float value) { properties[Shader.PropertyToID(propertyName)] = value; }
		public void SetFloat(int nameID, float value) { properties[nameID] = value; }
		public float GetFloat(string propertyName) { return GetFloat(Shader.PropertyToID(propertyName)); }
		/// <summary>
		/// A property that was never set reads as 0 here, where Unity gives the default value that
		/// the shader declares for it.
		/// </summary>
		public float GetFloat(int nameID) { object v; return properties.TryGetValue(nameID, out v) && v is float ? (float)v : 0f; }

		public void SetColor(string propertyName, Color value) { properties[Shader.PropertyToID(propertyName)] = value; }
		public void SetColor(int nameID, Color value) { properties[nameID] = value; }
		public Color GetColor(string propertyName) { return GetColor(Shader.PropertyToID(propertyName)); }
		public Color GetColor(int nameID)
		{
			object v;
			if (properties.TryGetValue(nameID, out v))
			{
				if (v is Color) return (Color)v;
				if (v is Vector4) { var q = (Vector4)v; return new Color(q.x, q.y, q.z, q.w); }
			}
			// In the same way, an unset colour reads as default(Color), all four channels zero,
			// and not as the shader's default.
			return default(Color);
		}

		public void SetVector(string propertyName, Vector4 value) { properties[Shader.PropertyToID(propertyName)] = value; }
		public void SetVector(int nameID, Vector4 value) { properties[nameID] = value; }
		public Vector4 GetVector(string propertyName) { return GetVector(Shader.PropertyToID(propertyName)); }
		public Vector4 GetVector(int nameID)
		{
			object v;
			if (properties.TryGetValue(nameID, out v))
			{
				if (v is Vector4) return (Vector4)v;
				if (v is Color) { var c = (Color)v; return new Vector4(c.r, c.g, c.b, c.a); }
			}
			return default(Vector4);
		}

		public void SetTexture(string propertyName, Texture value) { properties[Shader.PropertyToID(propertyName)] = value; }
		public void SetTexture(int nameID, Texture value) { properties[nameID] = value; }
		public Texture GetTexture(string propertyName) { return GetTexture(Shader.PropertyToID(propertyName)); }
		public Texture GetTexture(int nameID) { object v; return properties.TryGetValue(nameID, out v) ? v as Texture : null; }

		public void EnableKeyword(string keyword) { keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
		public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }

		/// <summary>Activates a pass for immediate drawing; nothing is drawn here.</summary>
		public bool SetPass(int pass) { return pass >= 0; }
	}
}
