/*
 * Base class for game states: each one holds a root GameObject and, on first access, finds its "0.
 * User Interface" and "1. World" children and caches them. Every lifecycle, update and input hook
 * is an empty virtual method, so subclasses override only the ones they need.
 */
using UnityEngine;

using UVector2 = UnityEngine.Vector2;
using UVector3 = UnityEngine.Vector3;

public abstract class GameState
{
	/// <summary>
	/// Nothing in this class sets it; it has to be set before UserInterfaceNode or WorldNode is
	/// first read.
	/// </summary>
	[RootGameStateObject] private GameObject rootGameObject;

	private GameObject userInterfaceNode;
	private GameObject worldNode;
	
	public bool KeepAlive;

    public GameObject RootGameObject { get { return rootGameObject; } }

	public GameObject UserInterfaceNode
	{
		get
		{
			if (userInterfaceNode == null)
			{
				// The child name must match exactly, because Transform.Find returns null for a
				// missing child and reading .gameObject on that null throws.
				userInterfaceNode = rootGameObject.transform.Find("0. User Interface").gameObject;
			}
			
			return userInterfaceNode;
		}
	}

	public GameObject WorldNode
	{
		get
		{
			if (worldNode == null)
			{
				worldNode = rootGameObject.transform.Find("1. World").gameObject;
			}
			
			return worldNode;
		}
	}

	public virtual void OnInitialisation() {}
	
	public virtual void OnForegroundUpdate() {}
	
	public virtual void OnBackgroundUpdate() {}
	
	public virtual void OnForegroundFixedUpdate() {}
	
	public virtual void OnInput() {}
	
	public virtual void OnPreGameStateActivation() {}
	
	public virtual void OnPostGameStateActivation() {}
	
	public virtual void OnPreGameStateDeactivation() {}
	
	public virtual void OnPostGameStateDeactivation() {}
}
