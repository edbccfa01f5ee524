// Stand-in for the scene's mission-end and escape-menu objects: what the end states and the menus' screens find.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
	public static partial class Scene
	{
		static partial void ConfigureMissionEnd()
		{
			// The screens' distortion overlays take clicks through their collider while powered down.
			Blanks.Companions[typeof(DistortionOverlayWorldControl)] = go => Once<BoxCollider>(go);

			// The MFD's extract button ends the mission by extraction.
			Action<Component> before;
			Blanks.Links.TryGetValue(typeof(MFDWorldControl), out before);
			Blanks.Links[typeof(MFDWorldControl)] = c =>
			{
				before?.Invoke(c);
				var extract = ((ButtonViewControl)Get(c, "extractButton")).gameObject;
				if (extract.GetComponent<ExtractDeadnautsButton>() == null)
					Blanks.Add(extract, typeof(ExtractDeadnautsButton));
			};
		}

		static partial void BuildMissionEnd(Dictionary<string, GameObject> roots)
		{
			Button(Interface(roots["GameOverGameState"]), "GameOverReturnButton", typeof(ReturnToMainMenuFromGameOver));
			Button(Interface(roots["GameOverGameState"]), "GameOverExitButton", typeof(ExitGameMenuButton));
			Button(Interface(roots["GameWinGameState"]), "GameWinReturnButton", typeof(ReturnToMainMenuFromGameOver));
		}
	}
}
