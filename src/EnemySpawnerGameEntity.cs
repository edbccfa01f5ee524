/*
 * Keeps spawning enemies for as long as the entity lives. OnStart registers an endless coroutine
 * that asks the current location to spawn from a random portal, then plays that portal's spawn
 * sound through its UI object. AddEnemySpawnerToLocation creates the spawner under the location's
 * anchor.
 */
using System.Collections;
using UnityEngine;

public class EnemySpawnerGameEntity : GameEntity
{
    [SerializeField] private float spawnDelay = 2.0f;

    protected override void OnStart()
    {
        // Started as a lifetime coroutine so that Recycle stops the endless loop.
        StartEntityLifetimeCoroutine(SpawnEnemies());
    }

    private IEnumerator SpawnEnemies()
    {
        while (true)
        {
            LocationGameEntity locationEntity = LocationGameEntity.CurrentLocation;

            if (locationEntity != null)
            {
                ArtifactGameModel spawnedArtifact = locationEntity.SpawnEnemyFromRandomPortal();

                if (spawnedArtifact != null)
                {
                    PortalGameEntity spawnedPortal = EntityManager.ModelToEntity<PortalGameEntity>(spawnedArtifact);

                    if (spawnedPortal != null)
                    {
                        spawnedPortal.GetUserInterfaceObject<PortalUserInterfaceObject>().PlayPortalSpawnSound();
                    }
                }
            }

            // With the default spawnDelay of 2, each wait falls between 1.5 and 3.5 seconds.
            yield return new WaitForSeconds(spawnDelay + Random.Range(-0.5f, 1.5f));
        }
    }

    public static void AddEnemySpawnerToLocation(LocationGameEntity location)
    {
        // A spawner is only created when the location reports at least one spawner point.
        if (location.GetEnemySpawnersAtPoints().Count > 0)
        {
            EntityManager.GetNewGameEntityForWorld<EnemySpawnerGameEntity>(location.EntityAnchor.transform, Vector3.zero, null);
        }
    }
}
