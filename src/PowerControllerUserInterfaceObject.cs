/*
 * Styles a power controller. In an inaccessible partition it is greyed and left static. Otherwise
 * a coroutine tied to the entity's lifetime checks every 0.1 seconds and raises _PowerLevel from 1
 * to 6 while the global interactable highlight is on and the controller is interactable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PowerControllerUserInterfaceObject : GameEntityUserInterfaceObject<PowerControllerGameEntity>
{
    bool inaccessible;

    protected override void OnGameEntityUserInterfaceObjectStart()
    {
        var partition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(transform.position);

        if (!partition.IsAccessible)
        {
            ApplyPerMaterialProperty("_Color", new Color(0.4f, 0.4f, 0.4f, 0.5f));
            inaccessible = true;
        }

        if (!inaccessible)
        {
            Entity.StartEntityLifetimeCoroutine(CheckInteractableVisibility());
        }
    }

    IEnumerator CheckInteractableVisibility()
    {
        var interactor = Entity as IGameEntityInteractable;
        var wfs = new WaitForSeconds(0.1f);

        while (true)
        {
            // The flag is checked first, so IsInteractable is read only while the highlight is on.
            if (ArtifactUserInterfaceObject.ShowIncreasedVisibilityForInteractables && interactor.IsInteractable)
            {
                ApplyPerMaterialProperty("_PowerLevel", 6f);
            }
            else
            {
                ApplyPerMaterialProperty("_PowerLevel", 1f);
            }
            
            yield return wfs;
        }
    }

    public void Reveal()
    {
        var effect = new PartitionRevealUISpecialEffect(this);
        PlayUISpecialEffect(effect, false);
    }
}
