// Stand-in for the roster screen's part of the first scene: the character generation buttons with their handlers.
using System;
using UnityEngine;

namespace Player
{
	public static partial class Scene
	{
		/// <summary>
		/// The character generation screen: the world control's panels are blank-filled; its buttons, each with the
		/// handler the screen's scripts name, sit beside them.
		/// </summary>
		static partial void ConfigureRoster()
		{
			// The name field edits text through a text mesh; a situation toggle is a button.
			Blanks.Companions[typeof(TextInputViewControl)] = go => Once<TMPro.TextMeshPro>(go);
			Blanks.Skipped.Add("CharacterGenerationWorldControl.stabilityButtons");
			Blanks.Skipped.Add("CharacterGenerationWorldControl.cropPortraitButton");

			Blanks.Links[typeof(CharacterGenerationWorldControl)] = c =>
			{
				GameObject ui = c.gameObject;
				var toggles = new System.Collections.Generic.List<CharGenStabilityOption>();
				foreach (AgentManager.SituationFactors factor in new[] { AgentManager.SituationFactors.ISOLATION, AgentManager.SituationFactors.COLLAPSE,
					AgentManager.SituationFactors.CONFINEMENT, AgentManager.SituationFactors.DEATH, AgentManager.SituationFactors.COMBAT })
					foreach (CharGenStabilityOption.SituationSettings setting in new[] { CharGenStabilityOption.SituationSettings.Negative,
						CharGenStabilityOption.SituationSettings.Neutral, CharGenStabilityOption.SituationSettings.Positive })
					{
						ButtonViewControl button = Button(ui, "CharGenStabilityOption " + factor + " " + setting, null);
						var toggle = Blanks.Add<CharGenStabilityOption>(button.gameObject);
						Field(toggle, "environmentFactor", factor);
						Field(toggle, "situationSetting", setting);
						toggles.Add(toggle);
					}
				Field(c, "stabilityButtons", toggles.ToArray());

				// Each phase's option list sits in its panel, fed by the screen's data delegate; clicks on it go to the
				// options handler beside it.
				foreach (object phase in (Array)Get(c, "phases"))
				{
					var panel = (ViewControl)Get(phase, "phasePanel");
					var options = (ContainerViewControl)Get(phase, "optionContainer");
					options.transform.parent = panel.transform;
					options.worldControlDataProvider = (WorldControl)c;
					options.dataProviderName = "charGenChildhoodOptions";
					Blanks.Add<CharacterGenerationChildhoodOptions>(options.gameObject);
					// An option label is clicked through its collider.
					((GameObject)Get(options, "templateLabelViewControl")).AddComponent<BoxCollider>();
				}

				Button(ui, "CharGenCreateNew", typeof(CharGenCreateNew));
				// The name field is as wide as the name box.
				var editName = Button(ui, "CharGenEditName", typeof(CharGenEditName)).GetComponent<CharGenEditName>();
				Field(Get(editName, "textInputControl"), "maximumTextMeshLength", 100f);
				Button(ui, "CharGenChangeGender", typeof(CharGenChangeGender));
				Button(ui, "CharGenNextPhaseButton", typeof(CharGenNextPhaseButton));
				Button(ui, "CharGenPreviousPhaseButton", typeof(CharGenPreviousPhaseButton));
				Button(ui, "CharGenDelete", typeof(CharGenDelete));
				Button(ui, "CharGenToMainMenuButton", typeof(CharGenToMainMenuButton));
				Portrait(c);
				foreach (CharacterGenerationGameState.Stats stat in Enum.GetValues(typeof(CharacterGenerationGameState.Stats)))
					foreach (bool decrease in new[] { false, true })
					{
						ButtonViewControl button = Button(ui, "CharGenChangeStat " + stat + (decrease ? " -" : " +"), null);
						var handler = Blanks.Add<CharGenChangeStat>(button.gameObject);
						Field(handler, "stat", stat);
						Field(handler, "decrease", decrease);
					}
			};
		}

		/// <summary>
		/// The portrait: import and crop buttons in the character window; the file browser window, shown in its place,
		/// with the list of the current folder (fed by the screen's data delegate), the selected file's label and its
		/// import, back and cancel buttons.
		/// </summary>
		static void Portrait(Component world)
		{
			var browser = (ViewControl)Get(world, "fileBrowserWindow");
			var charGen = (ViewControl)Get(world, "characterGenWindow");
			browser.gameObject.SetActive(false);

			Handler(Button(charGen.gameObject, "CharGenImportPictureButton", null), typeof(CharGenImportPictureButton), browser, charGen);
			Field(world, "cropPortraitButton", Button(charGen.gameObject, "CharGenCropPictureButton", typeof(CharGenCropPictureButton)));

			var list = Blanks.Add<ContainerViewControl>(Blanks.Child(browser.gameObject, "FileBrowserListBox"));
			list.worldControlDataProvider = (WorldControl)world;
			list.dataProviderName = "fileBrowserCurrentPath";
			Blanks.Add<FileBrowserListBox>(list.gameObject);
			((GameObject)Get(list, "templateLabelViewControl")).AddComponent<BoxCollider>();
			var selected = Blanks.Add<LabelViewControl>(Blanks.Child(browser.gameObject, "FileBrowserSelectedFile"));
			selected.worldControlDataProvider = (WorldControl)world;
			selected.dataProviderName = "fileBrowserSelectedFile";

			Handler(Button(browser.gameObject, "FileBrowserImportButton", null), typeof(FileBrowserImportButton), browser, charGen);
			Button(browser.gameObject, "FileBrowserBackButton", typeof(FileBrowserBackButton));
			Button(browser.gameObject, "FileBrowserCancelButton", typeof(FileBrowserCancelButton));
		}

		/// <summary>A handler that swaps the two windows, linked to them.</summary>
		static void Handler(ButtonViewControl button, Type type, ViewControl browser, ViewControl charGen)
		{
			Component handler = Blanks.AddWithCompanions(button.gameObject, type);
			Field(handler, "fileBrowserWindow", browser);
			Field(handler, "charGenWindow", charGen);
		}
	}
}
