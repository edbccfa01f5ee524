// Stand-in for UnityEngine.Behaviour: a component that can be enabled and disabled.
namespace UnityEngine
{
	/// <summary>
	/// A component with an enabled flag. For scripts, changing it sends OnEnable/OnDisable when the object is active.
	/// </summary>
	public class Behaviour : Component
	{
		bool enabledFlag = true;

		public bool enabled
		{
			get { return enabledFlag; }
			set
			{
				if (enabledFlag == value)
					return;
				enabledFlag = value;
				OnEnabledChanged();
			}
		}

		/// <summary>Enabled, and its game object active in the hierarchy.</summary>
		public bool isActiveAndEnabled
		{
			get { return enabledFlag && gameObject != null && gameObject.activeInHierarchy; }
		}

		internal virtual void OnEnabledChanged() { }

		/// <summary>Sets the flag without sending messages (used while copying a hierarchy).</summary>
		internal void SetEnabledSilently(bool value)
		{
			enabledFlag = value;
		}
	}
}
