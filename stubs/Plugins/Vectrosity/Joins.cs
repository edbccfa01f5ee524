// Stand-in for Vectrosity.Joins: how the corners between segments of a VectorLine are drawn.
namespace Vectrosity
{
	/// <summary>
	/// Corner style between segments. Held only; nothing is drawn.
	/// </summary>
	public enum Joins
	{
		Fill,
		Weld,
		None
	}
}
