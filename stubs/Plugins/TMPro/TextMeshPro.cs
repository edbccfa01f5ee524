// Stand-in for TMPro.TextMeshPro: the 3D text component. It holds its text, colours and size and draws nothing; its
// bounds are an estimate of the text block from the character and line counts, for layout.
using UnityEngine;

namespace TMPro
{
	/// <summary>
	/// Text shown on a mesh, drawn by the MeshRenderer on the same object.
	/// </summary>
	public class TextMeshPro : MonoBehaviour
	{
		/// <summary>
		/// Height of one line of text in local units per point of font size.
		/// </summary>
		private const float LineHeightPerPoint = 0.1f;
		/// <summary>
		/// Average advance of one character as a fraction of the line height.
		/// </summary>
		private const float CharacterWidthPerLine = 0.5f;

		[SerializeField]
		private string m_text = "";
		[SerializeField]
		private Color m_fontColor = Color.white;
		[SerializeField]
		private Color32 m_faceColor = new Color32(255, 255, 255, 255);
		[SerializeField]
		private float m_fontSize = 36f;

		private int meshUpdateCount;

		public string text
		{
			get { return m_text; }
			set { m_text = value ?? ""; }
		}

		public Color color
		{
			get { return m_fontColor; }
			set { m_fontColor = value; }
		}

		/// <summary>
		/// The face colour of the text's material.
		/// </summary>
		public Color32 faceColor
		{
			get { return m_faceColor; }
			set { m_faceColor = value; }
		}

		public float fontSize
		{
			get { return m_fontSize; }
			set { m_fontSize = value; }
		}

		/// <summary>
		/// Local extents of the text, centred on the object: as wide as the longest line and as tall as the line
		/// count, scaled by the font size. Empty text has zero size.
		/// </summary>
		public Bounds bounds
		{
			get
			{
				if (string.IsNullOrEmpty(m_text))
				{
					return new Bounds(Vector3.zero, Vector3.zero);
				}
				string[] lines = m_text.Split('\n');
				int longest = 0;
				for (int i = 0; i < lines.Length; i++)
				{
					int length = lines[i].TrimEnd('\r').Length;
					if (length > longest)
					{
						longest = length;
					}
				}
				float lineHeight = m_fontSize * LineHeightPerPoint;
				Vector3 size = new Vector3(longest * lineHeight * CharacterWidthPerLine, lines.Length * lineHeight, 0f);
				return new Bounds(Vector3.zero, size);
			}
		}

		/// <summary>
		/// Rebuilds the text mesh now; here only counted.
		/// </summary>
		public void ForceMeshUpdate()
		{
			meshUpdateCount++;
		}

		private void Awake()
		{
			// The text is drawn by a MeshRenderer on the same object, which callers reach through renderer.
			if (GetComponent<MeshRenderer>() == null)
			{
				gameObject.AddComponent<MeshRenderer>();
			}
		}
	}
}
