// Stand-in for the game's prefab, material, texture and text assets: blank placeholders registered with Resources.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Player
{
	/// <summary>
	/// Blank assets under the paths the scripts load: an entity prefab per game-entity type (the entity, its interface
	/// object partner, a collider, a sound emitter and a mesh), partition prefabs for every room size, the corridor,
	/// the watcher, materials, textures and the credits text. Built once per process, kept across scene resets.
	/// </summary>
	public static class Prefabs
	{
		/// <summary>Furniture artifacts with their own prefab, by the prefab name the code forms (spaces removed).</summary>
		public static readonly string[] Furniture =
		{
			"Dummy", "Bridgecomputer", "Console", "Locker", "Shelf", "Bunk", "Table", "Storagecrate", "Labbench", "Hatch",
		};

		static readonly string[] MaterialNames =
		{
			"AgentBuffArrowMaterial", "AgentSelectionMaterial", "ArcWaveMaterial", "ArrowTextureMaterial", "ClueMaterial",
			"DisconnectMaterial", "DragMaterial", "DropdownArrowMaterial", "LeapShadowMaterial", "MineFlashMaterial", "PingMaterial",
			"PingPassiveMaterial", "ScannerMaterial", "ShieldLineMaterial", "ShockwaveMaterial", "ShockwaveMineRingMaterial",
			"WaypointMaterial", "PortraitMaterial", "ShieldMaterial", "ShieldDebuffMaterial", "ShieldAlternateMaterial",
			"ProjectileMaterial",
		};

		static readonly string[] TextureNames = { "opendoor", "closedoor", "cover" };

		const int LargestRoom = 10;

		static Dictionary<string, UnityEngine.Object> assets;

		/// <summary>Registers every placeholder with Resources (made on the first call).</summary>
		public static void Register()
		{
			if (assets == null)
				assets = Make();
			foreach (var asset in assets)
				Resources.Register(asset.Key, asset.Value);
		}

		static Dictionary<string, UnityEngine.Object> Make()
		{
			var made = new Dictionary<string, UnityEngine.Object>();
			Type[] entities = typeof(GameEntity).Assembly.GetTypes()
				.Where(t => typeof(GameEntity).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericType).ToArray();
			foreach (Type entity in entities)
			{
				string name = entity.Name.Replace("GameEntity", "");
				made["Prefabs/" + name + "Prefab"] = Entity(name + "Prefab", entity);
			}
			foreach (string furniture in Furniture)
				made["Prefabs/" + furniture + "ArtifactPrefab"] = Entity(furniture + "ArtifactPrefab", typeof(ArtifactGameEntity));
			// A wall console is worked from a cell beside it, not stood on.
			Scene.Field(((GameObject)made["Prefabs/ConsoleArtifactPrefab"]).GetComponent<ArtifactGameEntity>(), "isCollidableArtifact", true);

			made["Prefabs/Partitions/Corridor"] = Entity("Corridor", typeof(PartitionGameEntity));
			Scene.Field(((GameObject)made["Prefabs/Partitions/Corridor"]).GetComponent<PartitionGameEntity>(), "isCorridor", true);
			for (int w = 2; w <= LargestRoom; w++)
				for (int h = w; h <= LargestRoom; h++)
				{
					string name = "Room " + w + "x" + h;
					made["Prefabs/Partitions/" + name] = Entity(name, typeof(PartitionGameEntity));
				}


			foreach (string material in MaterialNames)
				made["Materials/" + material] = Blanks.Asset(typeof(Material), material);
			foreach (string texture in TextureNames)
				made["Textures/" + texture] = Blanks.Asset(typeof(Texture2D), texture);
			made["Text/Credits"] = new TextAsset("") { name = "Credits" };
			return made;
		}

		/// <summary>A prefab root with the entity, its interface object, a collider, a sound emitter and a blank mesh.</summary>
		static GameObject Entity(string name, Type entity)
		{
			GameObject prefab = Resources.CreatePrefab(name);
			// The watcher's body is a skinned mesh (its interface object bends it; network nodes copy it).
			if (entity == typeof(WatcherGameEntity))
				prefab.AddComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh { name = name };
			else
			{
				prefab.AddComponent<MeshFilter>();
				prefab.AddComponent<MeshRenderer>();
			}
			if (typeof(AgentGameEntity).IsAssignableFrom(entity))
			{
				prefab.layer = LayerMask.NameToLayer("Agents");
				// An agent fills its grid cell (0.2 world units across).
				prefab.AddComponent<SphereCollider>().radius = 0.1f;
			}
			else if (typeof(DoorGameEntity).IsAssignableFrom(entity))
			{
				// Each hatch closes its half of the door's cell, thin along the corridor.
				foreach (string hatch in new[] { "Door Left", "Door Right" })
				{
					var box = Blanks.Child(prefab, hatch).AddComponent<BoxCollider>();
					box.size = new Vector3(0.1f, 0.5f, 0.05f);
					box.center = new Vector3(hatch == "Door Left" ? -0.05f : 0.05f, 0, 0);
				}
			}
			else
				prefab.AddComponent<BoxCollider>();
			prefab.AddComponent<SoundEmitter>();
			Component made = Blanks.Add(prefab, entity);
			Type partner = Partner(entity);
			if (partner != null)
				Blanks.Add(prefab, partner);
			else
				// Without an interface object the entity cannot be reset for reuse, so it is not pooled.
				Scene.Field(made, "noUserInterfaceObject", true);
			// Nor is one with only GameEntity's default reset, which warns that it is not meant for reuse; but a fallen crew
			// member's recycled body stays docked on their card, which a load otherwise takes for a free card.
			if (partner == null || entity.GetMethod("ResetGameEntity").DeclaringType == typeof(GameEntity) && entity != typeof(DeadnautAgentGameEntity))
				Scene.Field(made, "destroyOnRecycle", true);
			return prefab;
		}

		/// <summary>The interface object made for the entity type, or for the nearest base type that has one.</summary>
		static Type Partner(Type entity)
		{
			for (Type t = entity; t != null && t != typeof(GameEntity); t = t.BaseType)
			{
				Type partner = t.Assembly.GetType(t.Name.Replace("GameEntity", "UserInterfaceObject"));
				if (partner != null && !partner.IsAbstract && !partner.IsGenericTypeDefinition)
					return partner;
			}
			return null;
		}
	}
}
