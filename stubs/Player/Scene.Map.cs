// Stand-in for the mission map's part of the first scene and of its prefabs: the cameras' mouse position providers,
// the chatter box's audio source, the door prefab's hatches, the sentinel's turret and base and the hull's base quad,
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
		/// collider; a door's two hatches carry the hatch interface objects the door fades and measures; a sentinel's turret and base have their meshes; the location's hull starts from a quad.
		/// </summary>
		static partial void ConfigureMap()
		{
			Chain(typeof(CameraManager), c =>
			{
				foreach (string field in new[] { "defaultCameraMousePositionProvider", "uiCameraMousePositionProvider", "worldCameraMousePositionProvider" })
				{
					GameObject screen = Blanks.Child(c.gameObject, field);
					screen.AddComponent<MeshCollider>();
					Field(c, field, screen.AddComponent<ScreenMouseHandler>());
				}
			});
			// The chatter box speaks each line through its own audio source.
			Blanks.Companions[typeof(ChatterboxWorldControl)] = go => Once<AudioSource>(go);
			Chain(typeof(SentinelUserInterfaceObject), c =>
			{
				foreach (string part in new[] { "sentinelTurret", "sentinelBase" })
					Once<MeshFilter>((GameObject)Get(c, part));
			});
			// The hull is built from copies of a quad whose first four corners are moved.
			Chain(typeof(LocationUserInterfaceObject), c =>
			{
				var quad = new Mesh { name = "baseExteriorMesh" };
				quad.vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 1, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) };
				quad.triangles = new[] { 0, 1, 2, 0, 3, 1 };
				Field(c, "baseExteriorMesh", quad);
			});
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
		}
	}
}
