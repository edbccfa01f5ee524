// Stand-in for UnityEngine.Rigidbody: holds the body settings the scripts set; nothing is simulated.
namespace UnityEngine
{
	/// <summary>
	/// Physics body settings. The game only makes bodies kinematic and gravity-free, so no simulation runs.
	/// </summary>
	public class Rigidbody : Component
	{
		private bool m_IsKinematic;
		private bool m_UseGravity = true;

		public bool isKinematic
		{
			get { return m_IsKinematic; }
			set { m_IsKinematic = value; }
		}

		public bool useGravity
		{
			get { return m_UseGravity; }
			set { m_UseGravity = value; }
		}
	}
}
