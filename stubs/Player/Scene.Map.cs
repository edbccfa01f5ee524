// Stand-in for the mission map's part of the first scene and of its prefabs: the game and world cameras' poses, the
// virtual screen's quad with the cameras' mouse position providers, the origin tag, the network's height, the hacking view's exit button,
// the visibility checks of the ghost, door, artifact, power controller and sentinel prefabs, the chatter box's audio source, the door prefab's hatches, the sentinel's turret and base with their interface objects and the hull's base quad,
// all blank art.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
	public static partial class Scene
	{
		/// <summary>
		/// The game, interface and world cameras each read the mouse through a screen handler on the virtual screen's
		/// collider; a door's two hatches carry the hatch interface objects the door fades and measures; a sentinel's turret and base have their meshes and interface objects; the location's hull starts from a quad.
		/// </summary>
		static partial void ConfigureMap()
		{
			Chain(typeof(CameraManager), c =>
			{
				// The game camera looks down on the map at the scene's angle; the world camera films the virtual screen,
				// away from the map, and the screen's quad fills its view one unit ahead, so a hit's texture coordinate
				// is the mouse's viewport position.
				Transform game = ((Camera)Get(c, "defaultCamera")).transform;
				game.rotation = Quaternion.Euler(55f, 0f, 0f);
				game.position = new Vector3(0f, 6f, -4.2f);
				Camera world = (Camera)Get(c, "worldCamera");
				world.transform.position = new Vector3(0f, -500f, 0f);
				float halfHeight = (float)Math.Tan(world.fieldOfView * 0.5f * Math.PI / 180.0), halfWidth = halfHeight * world.aspect;
				var quad = new Mesh { name = "screen" };
				quad.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 1, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) };
				quad.triangles = new[] { 0, 1, 2, 0, 3, 1 };
				foreach (string field in new[] { "defaultCameraMousePositionProvider", "uiCameraMousePositionProvider", "worldCameraMousePositionProvider" })
				{
					GameObject screen = Blanks.Child(world.gameObject, field);
					screen.transform.localPosition = new Vector3(-halfWidth, -halfHeight, 1f);
					screen.transform.localScale = new Vector3(2f * halfWidth, 2f * halfHeight, 1f);
					screen.AddComponent<MeshFilter>().sharedMesh = quad;
					screen.AddComponent<MeshCollider>();
					Field(c, field, screen.AddComponent<ScreenMouseHandler>());
				}
			});
			// An enemy's skin shows its morphology, one texture each for TYPE_A to TYPE_D.
			Blanks.ArrayLengths["EnemyAgentUserInterfaceObject.enemyTypeTextures"] = 4;
			// The interface objects of a ghost and of what the crew can tag check their entity's visibility, which brings the
			// first sighting by the crew, and with it the tag.
			foreach (Type type in new[] { typeof(GhostAgentUserInterfaceObject), typeof(DoorUserInterfaceObject), typeof(ArtifactUserInterfaceObject), typeof(PowerControllerUserInterfaceObject), typeof(SentinelUserInterfaceObject) })
				Chain(type, c => Field(c, "enableVisibilityUpdates", true));
			// The chatter box speaks each line through its own audio source.
			Blanks.Companions[typeof(ChatterboxWorldControl)] = go => Once<AudioSource>(go);
			Chain(typeof(SentinelUserInterfaceObject), c =>
			{
				foreach (string part in new[] { "sentinelTurret", "sentinelBase" })
				{
					Once<MeshFilter>((GameObject)Get(c, part));
					// Each part fades in at the first sighting.
					Once<GenericUserInterfaceObject>((GameObject)Get(c, part));
				}
			});
			// The hull is built from copies of a quad whose first four corners are moved.
			Chain(typeof(LocationUserInterfaceObject), c =>
			{
				var quad = new Mesh { name = "baseExteriorMesh" };
				quad.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 1, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) };
				quad.triangles = new[] { 0, 1, 2, 0, 3, 1 };
				Field(c, "baseExteriorMesh", quad);
			});
			// The ship's network lies at the height the watchers travel it (0.55), where a hack line meets them.
			Chain(typeof(LocationGameEntity), c => ((GameObject)Get(c, "nodeAnchor")).transform.localPosition = new Vector3(0f, 0.55f, 0f));
			Chain(typeof(DoorUserInterfaceObject), c =>
			{
				foreach (string side in new[] { "leftHatch", "rightHatch" })
					Blanks.Add<DoorHatchUserInterfaceObject>((GameObject)Get(c, side));
			});
		}

		/// <summary>Adds a link after any the type already has.</summary>
		static void Chain(Type type, Action<Component> link)
		{
			Action<Component> before;
			Blanks.Links.TryGetValue(type, out before);
			Blanks.Links[type] = c =>
			{
				before?.Invoke(c);
				link(c);
			};
		}

		static partial void BuildMap(Dictionary<string, GameObject> roots)
		{
			// The origin tag that the tags of seen entities are cloned from, with the collider, renderer and mesh each clone reads.
			GameObject tag = Blanks.Child(Interface(roots["MapGameState"]), "TagViewControl");
			Once<MeshRenderer>(tag);
			Once<MeshFilter>(tag);
			// Each tag's collider is shaped to its text and bounds it on the screen.
			Once<BoxCollider>(tag);
			// It labels nothing itself: the tags cloned from it attach to what they label.
			Field(Blanks.Add<TagViewControl>(tag), "attachedGameObject", null);
			// The hacking view's button back to the map.
			Button(Interface(roots["MapHackingGameState"]), "ExitHackModeButton", typeof(ExitHackModeButtonButton));
		}
	}
}
