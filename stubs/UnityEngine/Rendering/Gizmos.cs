// Stand-in for UnityEngine.Gizmos: editor debug drawing, which draws nothing.
namespace UnityEngine
{
	/// <summary>Editor-only debug shapes (a sink).</summary>
	public static class Gizmos
	{
		public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
		public static Matrix4x4 matrix { get; set; }

		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
	}
}
