/*
 * Declares shared text-layout enums plus two structs: one records a laid-out character's position,
 * line metrics, scale, colour and style, the other snapshots word-wrap progress such as character
 * counts, advance, colour and mesh extents.
 */
using UnityEngine;

namespace TMPro
{
	public enum AlignmentTypes
	{
		Left = 0,
		Center = 1,
		Right = 2,
		Justified = 3
	}

	public enum AnchorPositions
	{
		/// <summary>
		/// Values 0 to 8 run row by row over a three-by-three grid; BaseLine adds 9.
		/// </summary>
		TopLeft = 0,
		Top = 1,
		TopRight = 2,
		Left = 3,
		Center = 4,
		Right = 5,
		BottomLeft = 6,
		Bottom = 7,
		BottomRight = 8,
		BaseLine = 9
	}

	public enum Compute_DistanceTransform_EventTypes
	{
		Processing = 0,
		Completed = 1
	}

	public enum FontStyles
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		Underline = 4,
		/// <summary>
		/// Values combine like bits: Bold 1, Italic 2, Underline 4, so BoldItalic is 1+2 = 3 and
		/// all three give 7.
		/// </summary>
		BoldItalic = 3,
		BoldUnderline = 5,
		BoldItalicUnderline = 7,
		ItalicUnderline = 6
	}

	public struct TMPro_CharacterInfo
	{
		public char Character;
		public short LineNumber;
		public short CharNumber;
		public short index;
		public short vertexIndex;
		public Vector3 BottomLeft;
		public Vector3 TopRight;
		public float TopLine;
		public float BaseLine;
		public float BottomLine;
		public float AspectRatio;
		public float Scale;
		public Color32 color;
		public FontStyles style;
		public bool isVisible;
	}

	public enum TextureMappingOptions
	{
		Character = 0,
		Line = 1,
		Paragraph = 2,
		MatchAspect = 3
	}

	public struct WordWrapState
	{
		public int previous_WordBreak;
		public int total_CharacterCount;
		public int visible_CharacterCount;
		public FontStyles fontStyle;
		public float fontScale;
		public float xAdvance;
		public float baselineOffset;
		public Color32 vertexColor;
		public Mesh_Extents meshExtents;
		public Mesh_Extents lineExtents;
	}
}
