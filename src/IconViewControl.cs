/*
 * Draws a quad icon whose texture is picked from a list of named states. At play start, it sizes
 * its own mesh copy and builds a name-to-index map. Each left click advances the state, wrapping
 * to 0, reports the new index to one optional handler and reapplies the texture. States can also
 * be set by name or index.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class IconViewControl : ViewControl
{
	#region Nested Types
	[System.Serializable]
	public class IconState
	{
		public string StateName;
		public Texture2D IconTexture;
		public ViewControlInputHandler InputHandler;
	}
	#endregion
	
	/// <summary>
	/// World size of one width or height unit; Width 4 gives 0.1.
	/// </summary>
	private const float IconSizeIncrement = 0.025f;
	
	[SerializeField]
	private Mesh baseQuadMesh = null;
	/// <summary>
	/// Per-control copy of the base quad, so scaling never changes the shared asset.
	/// </summary>
	[SerializeField, HideInInspector]
	private Mesh iconMesh = null;
	/// <summary>
	/// Vertices taken from the fresh copy and passed to every scale call.
	/// </summary>
	[SerializeField, HideInInspector]
	private Vector3[] meshVerticies = null;
	
	[SerializeField]
	private int currentIconState = 0;
	[SerializeField]
	private IconState[] iconStates = null;
	/// <summary>
	/// Ordinal, case-sensitive lookup filled at start; a name lookup before then finds nothing.
	/// </summary>
	private Dictionary<string, int> iconStatesByName = new Dictionary<string, int>(System.StringComparer.Ordinal);
	
	private Action<int> stateHandler = null;
	
	#region Public Properties
	public int CurrentIconState
	{
		get { return currentIconState; }
	}
	#endregion
	
	#region Public Methods
	public override void OnViewControlStart()
	{
		if(Application.isPlaying)
		{
			UpdateIcon();
			
			for(int i = 0; i < iconStates.Length; ++i)
			{
				if(iconStates[i] != null)
				{
					// Null entries are skipped, and Dictionary.Add throws on a duplicate
					// StateName.
					iconStatesByName.Add(iconStates[i].StateName, i);
				}
			}
		}
	}
	
	protected override void RecalculateViewBounds()
	{
		// Bounds are centred at the origin with no depth; Width 8 and Height 4 give 0.2 by 0.1.
		viewBounds = new Bounds(Vector3.zero, new Vector3(Width * IconSizeIncrement, Height * IconSizeIncrement, 0.0f));		
	}

	public override void OnViewControlValidate()
	{
		// Only update our dimensions when not playing
		if(!Application.isPlaying)
		{
			UpdateIcon();
		}
	}

	private void UpdateIcon()
	{
		if(iconMesh == null)
		{
			iconMesh = Instantiate(baseQuadMesh);
			meshVerticies = iconMesh.vertices;
			GetComponent<MeshFilter>().sharedMesh = iconMesh;	
		}
		
		MeshUtilities.ScaleMesh(ref iconMesh, meshVerticies, new Vector3(Width * IconSizeIncrement, Height * IconSizeIncrement, 1.0f));
		
		UpdateTexture();
	}
	
	private void UpdateTexture()
	{
		// The length check below keeps an empty state list from being indexed.
		currentIconState = Mathf.Clamp(currentIconState, 0, iconStates.Length - 1);
		if(iconStates.Length != 0)
		{
			IconState currentState = iconStates[currentIconState];
			// A state with no texture leaves the previous texture in place.
			if(currentState.IconTexture != null)
			{
				ApplyPerMaterialProperty("_MainTex", currentState.IconTexture);
			}
		}
	}
	
	/// <summary>
	/// Unknown names are ignored.
	/// </summary>
	public void SetIconState(string name)
	{
		int index;
		if(iconStatesByName.TryGetValue(name, out index))
		{
			currentIconState = index;
			UpdateTexture();
		}
	}
	
	public void SetIconState(int index)
	{
		// Out-of-range indices are ignored.
		if(index < iconStates.Length && index >= 0)
		{
			currentIconState = index;
			UpdateTexture();
		}
	}
	
	/// <summary>
	/// Holds a single handler; a later call replaces the earlier one.
	/// </summary>
	public void SetStateChangeHandler(Action<int> handler)
	{
		stateHandler = handler;
	}
	
	public override void OnViewControlMouseButtonDown(UserInterfaceObject.MouseInputState inputState, ViewControl child = null)
	{
		if(inputState.LeftMouseButton)
		{
			// With three states, a click at index 2 wraps to 0; the handler gets the new index
			// before the texture changes.
			++currentIconState;
			if(currentIconState == iconStates.Length)
			{
				currentIconState = 0;	
			}
			
			if(stateHandler != null)
			{
				stateHandler(currentIconState);
			}
			UpdateTexture();
		}
	}
	#endregion
}
