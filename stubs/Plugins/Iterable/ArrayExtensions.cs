// Stand-in for the Iterable library's two-dimensional array helpers: Rotate on T[,].
namespace Iterable
{
	/// <summary>
	/// Helpers for rectangular arrays.
	/// </summary>
	public static class ArrayExtensions
	{
		/// <summary>
		/// Returns a new array turned a quarter turn clockwise, reading the first index as the row from the top and
		/// the second as the column from the left: a rows×columns array becomes columns×rows, the first row becomes
		/// the last column and the first column becomes the first row reversed. The source is left unchanged.
		/// </summary>
		public static T[,] Rotate<T>(this T[,] grid)
		{
			int rows = grid.GetLength(0);
			int columns = grid.GetLength(1);
			T[,] rotated = new T[columns, rows];
			for (int r = 0; r < rows; r++)
			{
				for (int c = 0; c < columns; c++)
				{
					rotated[c, rows - 1 - r] = grid[r, c];
				}
			}
			return rotated;
		}
	}
}
