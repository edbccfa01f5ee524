// Stand-in for the ship's part of the first scene: the between-missions console (MFD buttons, deploy and equip buttons,
// map overlays and navigation, signals dial and direct signal buttons), the library (category buttons, plot course,
// locations, threats, crew manifests, market, order, cloning and their tabs), the equipment bench, the character panels'
// controls and the cards' bio switch and squelch button, all blank art.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Player
{
	public static partial class Scene
	{
		/// <summary>The MFD's mode buttons, one per tab, in the tabs' order.</summary>
		static readonly MFDWorldControl.MFDModes[] MFDButtons =
		{
			MFDWorldControl.MFDModes.Mission, MFDWorldControl.MFDModes.Location, MFDWorldControl.MFDModes.Security,
			MFDWorldControl.MFDModes.Power, MFDWorldControl.MFDModes.NoData,
		};

		/// <summary>Adds a link after the ones already set for the type.</summary>
		static void AddLink(Type type, Action<Component> link)
		{
			Action<Component> before;
			if (Blanks.Links.TryGetValue(type, out before))
				Blanks.Links[type] = c => { before(c); link(c); };
			else
				Blanks.Links[type] = link;
		}

		/// <summary>Names the view control's object and puts the handler script beside it, with a collider to be clicked.</summary>
		static void Handle(ViewControl view, string name, Type handler)
		{
			view.gameObject.name = name;
			Blanks.Add(view.gameObject, handler);
			if (view.GetComponent<Collider>() == null)
				view.gameObject.AddComponent<BoxCollider>();
		}

		/// <summary>
		/// Binds the list to the world control's data; its labels are clicked through their colliders, which the list
		/// turns off outside its view.
		/// </summary>
		static void Bind(ViewControl view, string data, Component provider)
		{
			view.dataProviderName = data;
			view.worldControlDataProvider = (WorldControl)provider;
			if (view is ContainerViewControl)
			{
				var template = (GameObject)Get(view, "templateLabelViewControl");
				if (template.GetComponent<Collider>() == null)
					template.AddComponent<BoxCollider>();
			}
		}

		/// <summary>A world-control button with its interaction script, in a radio group when one is named.</summary>
		static ButtonWorldControl WorldButton(GameObject parent, string name, Type handler, string group = null)
		{
			GameObject button = Blanks.Child(parent, name);
			var control = Blanks.Add<ButtonWorldControl>(button);
			Blanks.Add(button, handler);
			if (group != null)
			{
				Field(control, "buttonType", ButtonWorldControl.ButtonTypes.Radio);
				Field(control, "buttonGroupName", group);
			}
			return control;
		}

		/// <summary>
		/// The console's deploy and equip buttons carry their handlers; the MFD has one radio button per tab; the library
		/// has a category button per category (the campaign one is the library's own) and the plot-course button.
		/// </summary>
		static partial void ConfigureShip()
		{
			AddLink(typeof(MFDWorldControl), c =>
			{
				Handle((ButtonViewControl)Get(c, "deployButton"), "DeployDeadnautsButton", typeof(DeployDeadnautsButton));
				Handle((ButtonViewControl)Get(c, "equipButton"), "EquipCrewButton", typeof(EquipCrewButton));
				var buttons = new List<ButtonWorldControl>();
				foreach (MFDWorldControl.MFDModes mode in MFDButtons)
				{
					ButtonWorldControl button = WorldButton(c.gameObject, "MFDButton" + mode, typeof(MFDButtonInteractionHandler), "mfdButtons");
					Field(button.GetComponent<MFDButtonInteractionHandler>(), "mfdMode", mode);
					buttons.Add(button);
				}
				Field(buttons[0], "buttonGroup", buttons.ToArray());
				// The map overlays' toggle buttons and the map navigation buttons.
				foreach (OverlaysInteractionHandler.Overlays overlay in Enum.GetValues(typeof(OverlaysInteractionHandler.Overlays)))
					if (overlay != OverlaysInteractionHandler.Overlays.None)
					{
						ButtonWorldControl button = WorldButton(c.gameObject, "Overlay" + overlay + "Button", typeof(OverlaysInteractionHandler));
						Field(button, "buttonType", ButtonWorldControl.ButtonTypes.Toggle);
						Field(button.GetComponent<OverlaysInteractionHandler>(), "overlayMode", overlay);
					}
				foreach (MapNavigationInteractionHandler.NavigationCommands command in Enum.GetValues(typeof(MapNavigationInteractionHandler.NavigationCommands)))
					if (command != MapNavigationInteractionHandler.NavigationCommands.None)
						Field(WorldButton(c.gameObject, "MapNavigation" + command + "Button", typeof(MapNavigationInteractionHandler)).GetComponent<MapNavigationInteractionHandler>(), "navigationCommand", command);
			});
			AddLink(typeof(CharacterBezelWorldControl), ConfigureBench);
			AddLink(typeof(CharacterBezelWorldControl), ConfigurePanels);
			// The market's filter buttons link to each other and to the market list, set with the list.
			Blanks.Skipped.Add("FilterMarketButton.allFilterButtons");
			Blanks.Skipped.Add("FilterMarketButton.marketContainerViewControl");
			// The cards' bio switch turns between the bio and the stats side, flipping the cards.
			AddLink(typeof(CardViewControl), c =>
			{
				var bioSwitch = (DialWorldControl)Get(c, "bioSwitch");
				DialPositions(bioSwitch, "Bio", "Stats");
				bioSwitch.gameObject.AddComponent<BoxCollider>();
				Blanks.Add<BioSwitchInteractionHandler>(bioSwitch.gameObject);
			});
			// The card's squelch button silences its own card's health alert.
			Blanks.Skipped.Add("SquelchAlertButton.deadnautCard");
			AddLink(typeof(CardViewControl), c =>
			{
				var squelch = (ButtonViewControl)Get(c, "squelchButton");
				Handle(squelch, "SquelchAlertButton", typeof(SquelchAlertButton));
				squelch.CollisionType = ViewControl.CollisionTypes.InputOnly;
				Field(squelch.GetComponent<SquelchAlertButton>(), "deadnautCard", c);
			});
			// A console light shows through its base's renderer.
			AddLink(typeof(LightWorldControl), c => Once<MeshRenderer>((GameObject)Get(c, "lightBase")));
			AddLink(typeof(LibraryWorldControl), c =>
			{
				var campaign = (ButtonWorldControl)Get(c, "campaignLibraryButton");
				campaign.gameObject.name = "LibraryCampaignButton";
				Field(Blanks.Add<LibraryButtonInteractionHandler>(campaign.gameObject), "category", LibraryWorldControl.Categories.Campaign);
				foreach (LibraryWorldControl.Categories category in Enum.GetValues(typeof(LibraryWorldControl.Categories)))
					if (category != LibraryWorldControl.Categories.None && category != LibraryWorldControl.Categories.Campaign)
						Field(WorldButton(c.gameObject, "Library" + category + "Button", typeof(LibraryButtonInteractionHandler)).GetComponent<LibraryButtonInteractionHandler>(), "category", category);
				Handle((ButtonViewControl)Get(c, "plotCourseButton"), "PlotCourseButton", typeof(PlotCourseButton));
				ConfigureComms(c);
				GameObject locations = CategoryView(c, LibraryWorldControl.Categories.Locations);
				Bind(Blanks.Add<LabelViewControl>(Blanks.Child(locations, "ShipNameLabel")), "shipName", c);
				DropDown(locations, "LocationDropDown", "locationsList", c, typeof(LocationDropDown));
				ConfigureThreats(c);
				ConfigureCrewLogs(c);
			});
		}

		/// <summary>The bench's equipment slots: each has a select button and an unequip ("X") button.</summary>
		static readonly (ArtifactTemplateManager.EquipTypes slot, int number)[] EquipSlots =
		{
			(ArtifactTemplateManager.EquipTypes.SUIT, 0), (ArtifactTemplateManager.EquipTypes.PRIMARY, 0),
			(ArtifactTemplateManager.EquipTypes.SIDE_ARM, 0), (ArtifactTemplateManager.EquipTypes.PASSIVE, 0),
			(ArtifactTemplateManager.EquipTypes.STIM, 0), (ArtifactTemplateManager.EquipTypes.STIM, 1),
		};

		/// <summary>
		/// The bench: the slot buttons in the mid-mission equip frame, and the available-items list bound to the selected
		/// crew member's known items for the slot, clicked through its handler.
		/// </summary>
		static void ConfigureBench(Component c)
		{
			var frame = (GameObject)Get(c, "equipItemFrameMidMission");
			foreach (var (slot, number) in EquipSlots)
				foreach (bool unequip in new[] { false, true })
				{
					ButtonViewControl button = Button(frame, (unequip ? "UnequipSlot" : "EquipSlot") + slot + number, typeof(ChangeEquipmentSlotButton));
					button.gameObject.AddComponent<BoxCollider>();
					var handler = button.GetComponent<ChangeEquipmentSlotButton>();
					Field(handler, "slotType", slot);
					Field(handler, "slotNumber", number);
					Field(handler, "isUnEquip", unequip);
				}
			var items = (ContainerViewControl)Get(c, "availableItemsContainer");
			Bind(items, "equipViewAvailableEquipment", c);
			Handle(items, "EquipViewAvailableItemsContainer", typeof(EquipViewAvailableItemsContainer));
		}

		/// <summary>
		/// The character panels' controls: a button per panel, the two-way switch between the physical and mental panel
		/// and the relationships, and the dial between the backstory and the skills.
		/// </summary>
		static void ConfigurePanels(Component bezel)
		{
			foreach (CharacterBezelWorldControl.CharacterPanelModes mode in Enum.GetValues(typeof(CharacterBezelWorldControl.CharacterPanelModes)))
				Field(WorldButton(bezel.gameObject, "CharacterPanel" + mode + "Button", typeof(CharacterPanelButtonInteractionHandler)).GetComponent<CharacterPanelButtonInteractionHandler>(), "linkedPanelMode", mode);
			GameObject modeSwitch = Blanks.Child(bezel.gameObject, "CharacterPanelModeSwitch");
			modeSwitch.AddComponent<BoxCollider>();
			Blanks.Add<GaugeWorldControl>(modeSwitch);
			Blanks.Add<CharacterPanelModeInteractionHandler>(modeSwitch);
			GameObject dial = Blanks.Child(bezel.gameObject, "HistoryAndSkillsDial");
			dial.AddComponent<BoxCollider>();
			DialPositions(Blanks.Add<DialWorldControl>(dial), "History", "Skills");
			Blanks.Add<HistoryAndSkillsInteractionHandler>(dial);
		}

		/// <summary>The library's view for the category.</summary>
		static GameObject CategoryView(Component library, LibraryWorldControl.Categories category)
		{
			foreach (object link in (Array)Get(library, "categories"))
				if ((LibraryWorldControl.Categories)Get(link, "category") == category)
				{
					var view = (ViewControl)Get(link, "categoryViewControl");
					view.gameObject.name = category + "View";
					return view.gameObject;
				}
			throw new MissingFieldException(category.ToString());
		}

		/// <summary>
		/// The communications view: the market list and the order list (both clicked through the market handler), the
		/// clear and transmit buttons, the dead crew list and the clone button.
		/// </summary>
		static void ConfigureComms(Component library)
		{
			GameObject comms = CategoryView(library, LibraryWorldControl.Categories.Communications);
			foreach (var (field, data, name) in new[] { ("marketItemsContainer", "commsItemsList", "MarketListBox"), ("orderedItemsContainer", "commsOrderedItemsList", "OrderedListBox") })
			{
				var list = (ContainerViewControl)Get(library, field);
				list.transform.parent = comms.transform;
				Bind(list, data, library);
				Handle(list, name, typeof(MarketListBox));
			}
			// The category drop-down and one filter button per attachment type, over the market list.
			Handle(Blanks.Add<DropDownButtonViewControl>(Blanks.Child(comms, "MarketCategoryDropDown")), "MarketCategoryDropDown", typeof(MarketCategoryDropDown));
			var filters = new List<FilterMarketButton>();
			foreach (ArtifactTemplateManager.AttachmentTypes type in Enum.GetValues(typeof(ArtifactTemplateManager.AttachmentTypes)))
			{
				var icon = Blanks.Add<TextureViewControl>(Blanks.Child(comms, "FilterMarket" + type));
				Handle(icon, icon.gameObject.name, typeof(FilterMarketButton));
				var filter = icon.GetComponent<FilterMarketButton>();
				Field(filter, "attachmentFilter", type);
				Field(filter, "marketContainerViewControl", Get(library, "marketItemsContainer"));
				filters.Add(filter);
			}
			foreach (FilterMarketButton filter in filters)
				Field(filter, "allFilterButtons", filters.ToArray());
			// The controls a transmission locks are clickable ones.
			foreach (ViewControl locked in (ViewControl[])Get(library, "transmitControlsToDisable"))
				if (locked.GetComponent<Collider>() == null)
					locked.gameObject.AddComponent<BoxCollider>();
			Button(comms, "ClearOrderButton", typeof(ClearOrderButton)).gameObject.AddComponent<BoxCollider>();
			Button(comms, "TransmitOrderButton", typeof(TransmitOrderButton)).gameObject.AddComponent<BoxCollider>();
			var dead = Blanks.Add<ContainerViewControl>(Blanks.Child(comms, "DeadCharacterListBox"));
			Bind(dead, "commsDeadCharacterList", library);
			Handle(dead, "DeadCharacterListBox", typeof(DeadCharacterListBox));
			Button(comms, "InitiateCloneButton", typeof(InitiateCloneButton)).gameObject.AddComponent<BoxCollider>();
			// The market tab and the cloning tab, each showing its own lists.
			var market = new ViewControl[] { (ViewControl)Get(library, "marketItemsContainer"), (ViewControl)Get(library, "orderedItemsContainer") };
			var cloning = new ViewControl[] { dead };
			TabButton(comms, "CommsMarketTab", typeof(CommsTabButton), cloning, market);
			TabButton(comms, "CommsCloningTab", typeof(CommsTabButton), market, cloning);
		}

		/// <summary>A library drop-down bound to its list of options, taking clicks on itself and on its options.</summary>
		static DropDownButtonViewControl DropDown(GameObject parent, string name, string data, Component library, Type handler)
		{
			var dropDown = Blanks.Add<DropDownButtonViewControl>(Blanks.Child(parent, name));
			Bind(dropDown, data, library);
			Handle(dropDown, name, handler);
			dropDown.CollisionType = ViewControl.CollisionTypes.InputOnly;
			dropDown.ChildInputHandling = ViewControl.ChildInputHandlingTypes.MouseOverAndInputs;
			return dropDown;
		}

		/// <summary>A label bound to the library's data.</summary>
		static LabelViewControl BoundLabel(GameObject parent, string name, string data, Component library)
		{
			var label = Blanks.Add<LabelViewControl>(Blanks.Child(parent, name));
			Bind(label, data, library);
			return label;
		}

		/// <summary>A tab button of the handler's kind: it hides the one group of panels and shows the other.</summary>
		static void TabButton(GameObject parent, string name, Type handler, ViewControl[] hide, ViewControl[] show)
		{
			ButtonViewControl button = Button(parent, name, handler);
			button.gameObject.AddComponent<BoxCollider>();
			button.CollisionType = ViewControl.CollisionTypes.InputOnly;
			var tab = button.GetComponent<ViewControlInputHandler>();
			Field(tab, "elementsToHide", hide);
			Field(tab, "elementsToShow", show);
		}

		/// <summary>
		/// The threats view: the drop-down of known species, their description, and the attack and defence panels
		/// switched by their tab buttons.
		/// </summary>
		static void ConfigureThreats(Component library)
		{
			GameObject threats = CategoryView(library, LibraryWorldControl.Categories.Threats);
			DropDown(threats, "ThreatsDropDown", "threatsList", library, typeof(ThreatsDropDown));
			BoundLabel(threats, "ThreatDescriptionLabel", "threatBaseDescription", library);
			var attack = Blanks.Add<FrameViewControl>(Blanks.Child(threats, "ThreatAttackPanel"));
			BoundLabel(attack.gameObject, "ThreatAttackMeleeLabel", "threatAttackMeleeLabel", library);
			var defence = Blanks.Add<FrameViewControl>(Blanks.Child(threats, "ThreatDefensePanel"));
			BoundLabel(defence.gameObject, "ThreatDefenseMeleeLabel", "threatDefenseMeleeLabel", library);
			defence.gameObject.SetActive(false);
			TabButton(threats, "ThreatAttackTabButton", typeof(AttackDefenseTabButton), new ViewControl[] { defence }, new ViewControl[] { attack });
			TabButton(threats, "ThreatDefenseTabButton", typeof(AttackDefenseTabButton), new ViewControl[] { attack }, new ViewControl[] { defence });
		}

		/// <summary>The crew manifests: the drop-down of ships with known crew, the crew list and the chosen member's log.</summary>
		static void ConfigureCrewLogs(Component library)
		{
			GameObject aliens = CategoryView(library, LibraryWorldControl.Categories.Aliens);
			DropDown(aliens, "CrewListDropDown", "alienShipsForManifests", library, typeof(CrewListDropDown));
			var crew = Blanks.Add<ContainerViewControl>(Blanks.Child(aliens, "CrewListBox"));
			Bind(crew, "alienCrewList", library);
			Handle(crew, "CrewListBox", typeof(CrewListBox));
			BoundLabel(aliens, "AlienCrewMemberNameLabel", "alienCrewMemberName", library);
			BoundLabel(aliens, "AlienCrewLogLabel", "alienCrewLog", library);
		}

		/// <summary>Sets the dial's named positions, 45 degrees apart.</summary>
		static void DialPositions(DialWorldControl dial, params string[] names)
		{
			FieldInfo positions = typeof(DialWorldControl).GetField("dialPositions", BindingFlags.Instance | BindingFlags.NonPublic);
			Array array = Array.CreateInstance(positions.FieldType.GetElementType(), names.Length);
			for (int i = 0; i < names.Length; i++)
			{
				object position = Activator.CreateInstance(positions.FieldType.GetElementType(), true);
				position.GetType().GetField("Name").SetValue(position, names[i]);
				position.GetType().GetField("Rotation").SetValue(position, i * 45f);
				array.SetValue(position, i);
			}
			positions.SetValue(dial, array);
		}

		/// <summary>
		/// The console's signals dial: three positions (audio, video, data), each with its boost light, and the direct
		/// signal buttons.
		/// </summary>
		static partial void BuildShip(Dictionary<string, GameObject> roots)
		{
			GameObject console = roots["MidMissionGameState"].transform.Find("1. World").gameObject;
			GameObject dialObject = Blanks.Child(console, "SignalsDial");
			dialObject.AddComponent<BoxCollider>();
			var dial = Blanks.Add<DialWorldControl>(dialObject);
			DialPositions(dial, "Audio", "Video", "Data");
			Blanks.ArrayLengths["SignalsDialInteractionHandler.boostLights"] = 3;
			Blanks.Add<SignalsDialInteractionHandler>(dialObject);
			// A button beside the dial for each signal turns the dial straight to it.
			Blanks.Skipped.Add("DirectSignalsInteractionHandler.signalsDial");
			foreach (GlitchManager.SignalTypes signal in new[] { GlitchManager.SignalTypes.Audio, GlitchManager.SignalTypes.Video, GlitchManager.SignalTypes.Data })
			{
				var direct = WorldButton(console, "DirectSignal" + signal + "Button", typeof(DirectSignalsInteractionHandler)).GetComponent<DirectSignalsInteractionHandler>();
				Field(direct, "signalType", signal);
				Field(direct, "signalsDial", dial);
			}
		}
	}
}
