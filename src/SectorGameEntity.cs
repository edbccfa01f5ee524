/*
 * Sector entities hold a sector model built from a template, create location entities within it,
 * and attach themselves to the current domain when they wake. The first sector to wake is exposed
 * as CurrentSector. GenerateSector must run before CreateLocationInSector, which needs the stored
 * campaign template and the assigned model.
 */
using System;
using System.Linq;
using UnityEngine;

public class SectorGameEntity : GameEntity
{
	private CampaignTemplate currentCampaignTemplate;

	private static SectorGameEntity currentSector;

	private DomainGameEntity parentDomain;

	private LocationGameEntity[] cachedLocations;

	public void GenerateSector(SectorTemplate sectorTemplate, CampaignTemplate campaignTemplate)
	{
		currentCampaignTemplate = campaignTemplate;
		SectorGameModel sectorGameModel = new SectorGameModel();
		sectorGameModel.FromTemplate(sectorTemplate);
		AssignModel(sectorGameModel);
	}

	private LocationGameModel CreateNewLocationInSector(SectorGameModel sectorModel, CampaignTemplate campaignTemplate, int idx)
	{
		// The location type is drawn from the campaign's weighted table of location templates.
		LocationTemplate key = campaignTemplate.locationTypesByWeight.Random().Key;
		// Obscurity rises with the index: idx 0 gives 0.5, and idx 2 gives 0.9.
		float obscurity = 0.5f + idx * 0.2f;
		LocationGameModel locationGameModel = new LocationGameModel(key, sectorModel, obscurity);
		sectorModel.locations.Add(locationGameModel);
		// The new location entity is placed under this sector's transform, given this sector as
		// its parent and marked as generated.
		LocationGameEntity newGameEntityForWorld = EntityManager.GetNewGameEntityForWorld<LocationGameEntity>(base.transform, default(Vector3), null, null);
		newGameEntityForWorld.SetParentSector(this);
		newGameEntityForWorld.AssignModel(locationGameModel);
		newGameEntityForWorld.locationGenerated = true;
		return locationGameModel;
	}

	public void CreateLocationInSector(int idx)
	{
		SectorGameModel gameModel = GetGameModel<SectorGameModel>();
		CreateNewLocationInSector(gameModel, currentCampaignTemplate, idx);
	}

	public static SectorGameEntity CurrentSector => currentSector;

	public DomainGameEntity ParentDomain => parentDomain;

	public void SetParentDomain(DomainGameEntity domain)
	{
		parentDomain = domain;
		base.transform.parent = parentDomain.transform;
	}

	public LocationGameEntity[] Locations
	{
		get
		{
			// Built on first read by scanning all location entities, then kept; later reads return
			// the same array.
			if (cachedLocations == null)
			{
				using (PooledList<LocationGameEntity> pooledList = PooledList<LocationGameEntity>.GetFreeCollection(32))
				{
					foreach (LocationGameEntity entitiesOfType in EntityManager.GetEntitiesOfType<LocationGameEntity>())
					{
						if (entitiesOfType.ParentSector == this)
						{
							pooledList.Add(entitiesOfType);
							continue;
						}
						// A location whose parent is a different sector is skipped; only one with no
						// parent throws.
						if (entitiesOfType.ParentSector == null)
						{
							throw new Exception("Location exists with no parent sector! You must assign a parent sector to all generated locations!");
						}
					}
					cachedLocations = pooledList.ToArray();
					return cachedLocations;
				}
			}
			return cachedLocations;
		}
	}

	protected override void OnAwake()
	{
		// Requires a current domain, since SetParentDomain reads its transform.
		SetParentDomain(DomainGameEntity.CurrentDomain);
		// A sector that wakes later does not replace the current one.
		if (currentSector == null)
		{
			currentSector = this;
		}
	}
}
