// Stand-in for Vectrosity.LineType: how the points of a VectorLine are joined into segments.
namespace Vectrosity
{
	/// <summary>
	/// Continuous joins each point to the next; Discrete takes the points in pairs.
	/// </summary>
	public enum LineType
	{
		Continuous,
		Discrete
	}
}
