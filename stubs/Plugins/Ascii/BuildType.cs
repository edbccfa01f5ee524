// Stand-in for Common.BuildType: the kinds of build a product can be, compared with the product's own build enum.
namespace Common
{
	/// <summary>
	/// A kind of build. A product's build value (any enum) is of this kind when the value's name is one of the
	/// kind's names: Development matches a build named Development or Debug.
	/// </summary>
	public sealed class BuildType
	{
		public static readonly BuildType Development = new BuildType("Development", "Debug");

		private readonly string[] names;

		private BuildType(params string[] names)
		{
			this.names = names;
		}

		/// <summary>
		/// True when the build value's name is one of this kind's names.
		/// </summary>
		public bool Matches(System.Enum build)
		{
			if (build == null)
			{
				return false;
			}
			string name = build.ToString();
			for (int i = 0; i < names.Length; i++)
			{
				if (name == names[i])
				{
					return true;
				}
			}
			return false;
		}

		public static bool operator ==(System.Enum build, BuildType type)
		{
			return !ReferenceEquals(type, null) && type.Matches(build);
		}

		public static bool operator !=(System.Enum build, BuildType type)
		{
			return !(build == type);
		}

		public override bool Equals(object obj)
		{
			return ReferenceEquals(this, obj);
		}

		public override int GetHashCode()
		{
			return names[0].GetHashCode();
		}

		public override string ToString()
		{
			return names[0];
		}
	}
}
