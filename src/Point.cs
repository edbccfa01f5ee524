using System;

namespace UnityEngine
{
	/// <summary>
	/// A cell of the location grid: two integer coordinates with value equality, so it can key
	/// dictionaries and sets. Point.Empty is (0, 0), which is also a valid cell.
	/// </summary>
	public struct Point : IEquatable<Point>
	{
		public static readonly Point Empty = new Point(0, 0);

		public int X;
		public int Y;

		public Point(int x, int y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Straight-line (Euclidean) distance between two cells.
		/// </summary>
		public static float Distance(Point a, Point b)
		{
			float dx = a.X - b.X;
			float dy = a.Y - b.Y;
			return (float)Math.Sqrt(dx * dx + dy * dy);
		}

		/// <summary>
		/// The cell as a vector, X to x and Y to y.
		/// </summary>
		public Vector2 ToVector()
		{
			return new Vector2(X, Y);
		}

		public static Point operator +(Point a, Point b) => new Point(a.X + b.X, a.Y + b.Y);

		public static Point operator -(Point a, Point b) => new Point(a.X - b.X, a.Y - b.Y);

		public static Point operator *(Point a, int scale) => new Point(a.X * scale, a.Y * scale);

		public static bool operator ==(Point a, Point b) => a.X == b.X && a.Y == b.Y;

		public static bool operator !=(Point a, Point b) => a.X != b.X || a.Y != b.Y;

		public bool Equals(Point other) => X == other.X && Y == other.Y;

		public override bool Equals(object obj) => obj is Point other && Equals(other);

		public override int GetHashCode()
		{
			// Grid coordinates are small, so the low 16 bits of each keep neighbouring cells
			// apart.
			return (X << 16) ^ (Y & 0xFFFF);
		}

		public override string ToString() => "(" + X + ", " + Y + ")";
	}
}
