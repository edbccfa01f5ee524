// Stand-in for UnityEngine's script attributes (SerializeField, Range, Tooltip, HideInInspector, TextArea, Multiline, RequireComponent, ExecuteInEditMode, PropertyAttribute).
using System;

namespace UnityEngine
{
	/// <summary>Makes a non-public field serialized: Instantiate copies it.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	/// <summary>Base of inspector drawing attributes.</summary>
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute
	{
	}

	/// <summary>Inspector slider limits; metadata only.</summary>
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class RangeAttribute : PropertyAttribute
	{
		internal readonly float min;
		internal readonly float max;

		public RangeAttribute(float min, float max)
		{
			this.min = min;
			this.max = max;
		}
	}

	/// <summary>Inspector tooltip; metadata only.</summary>
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public class TooltipAttribute : PropertyAttribute
	{
		internal readonly string tooltip;

		public TooltipAttribute(string tooltip)
		{
			this.tooltip = tooltip;
		}
	}

	/// <summary>Hides a field in the inspector; metadata only.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	/// <summary>Multi-line text box in the inspector; metadata only.</summary>
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class TextAreaAttribute : PropertyAttribute
	{
		internal readonly int minLines;
		internal readonly int maxLines;

		public TextAreaAttribute(int minLines, int maxLines)
		{
			this.minLines = minLines;
			this.maxLines = maxLines;
		}
	}

	/// <summary>Multi-line text field in the inspector; metadata only.</summary>
	[AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class MultilineAttribute : PropertyAttribute
	{
		public MultilineAttribute()
		{
		}
	}

	/// <summary>Components the editor adds alongside the script; metadata only (the scripts add them themselves).</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal Type m_Type0;
		internal Type m_Type1;

		public RequireComponent(Type requiredComponent, Type requiredComponent2)
		{
			m_Type0 = requiredComponent;
			m_Type1 = requiredComponent2;
		}
	}

	/// <summary>Runs the script in the editor too; metadata only.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}
}
