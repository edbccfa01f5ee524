// Stand-in for UnityEngine.Collision: the argument of collision messages; no contacts are ever produced.
namespace UnityEngine
{
	/// <summary>
	/// Collision report passed to OnCollisionEnter. Nothing is simulated, so none is sent.
	/// </summary>
	public class Collision
	{
	}
}
