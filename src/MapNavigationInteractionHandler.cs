/*
 * Turns an inspector-chosen navigation command into camera manager actions. Mouse down runs the
 * matching action from the first table and mouse up runs the action from the second. Only the four
 * directional pans have a release action, so panning runs while the button is held, and orbit and
 * zoom act once per press.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapNavigationInteractionHandler : WorldControlInteractionScript
{
	public enum NavigationCommands
	{
		None,
		OrbitLeft,
		OrbitRight,
		Up,
		Down,
		Left,
		Right,
		ZoomIn,
		ZoomOut,
	}

	[SerializeField]
	private NavigationCommands navigationCommand;

	/// <summary>
	/// Every enum value has an entry, so the indexer lookup succeeds. A new enum value needs
	/// entries in both tables, or the lookup throws KeyNotFoundException.
	/// </summary>
	Dictionary<NavigationCommands, System.Action> navigationCommandDelegates = new Dictionary<NavigationCommands, System.Action>()
	{
		{ NavigationCommands.None, null },
		{ NavigationCommands.OrbitLeft, CameraManager.Commands.OrbitLeft },
		{ NavigationCommands.OrbitRight, CameraManager.Commands.OrbitRight },
		{ NavigationCommands.ZoomIn, CameraManager.Commands.ZoomIn },
		{ NavigationCommands.ZoomOut, CameraManager.Commands.ZoomOut },
		{ NavigationCommands.Up, CameraManager.Commands.BeginUp },
		{ NavigationCommands.Down, CameraManager.Commands.BeginDown },
		{ NavigationCommands.Left, CameraManager.Commands.BeginLeft },
		{ NavigationCommands.Right, CameraManager.Commands.BeginRight },
	};

	/// <summary>
	/// Only Up, Down, Left and Right have an End action, which stops the motion their Begin call
	/// started.
	/// </summary>
	Dictionary<NavigationCommands, System.Action> navigationCommandMouseUpDelegates = new Dictionary<NavigationCommands, System.Action>()
	{
		{ NavigationCommands.None, null },
		{ NavigationCommands.OrbitLeft, null },
		{ NavigationCommands.OrbitRight, null },
		{ NavigationCommands.ZoomIn, null },
		{ NavigationCommands.ZoomOut, null },
		{ NavigationCommands.Up, CameraManager.Commands.EndUp },
		{ NavigationCommands.Down, CameraManager.Commands.EndDown },
		{ NavigationCommands.Left, CameraManager.Commands.EndLeft },
		{ NavigationCommands.Right, CameraManager.Commands.EndRight },
	};

	public override void OnInteraction(WorldControl sender, UserInterfaceObject.MouseInputState inputState, object arguments)
	{
		if ((ButtonWorldControl)sender != null && inputState.LeftMouseButton)
		{
			System.Action command = navigationCommandDelegates[this.navigationCommand];
			// None maps to null, so it does nothing.
			if (command != null)
			{
				command();
			}
		}
	}

	public override void OnInteractionMouseUp(WorldControl sender, UserInterfaceObject.MouseInputState inputState)
	{
		if ((ButtonWorldControl)sender != null && inputState.LeftMouseButton)
		{
			System.Action command = navigationCommandMouseUpDelegates[this.navigationCommand];
			if (command != null)
			{
				command();
			}
		}
	}
}
