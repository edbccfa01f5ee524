/*
 * Drives a wall entity's visuals. Length counts grid cells from the rear anchor's x offset, and
 * RevealWall resets the entity's seen state and plays the partition reveal effect.
 */
using UnityEngine;

public class WallUserInterfaceObject : GameEntityUserInterfaceObject<WallGameEntity>
{
    [SerializeField]
    private Transform rearAnchor;
    [SerializeField]
    private Transform frontAnchor;


    public int Length
    {
        // With a grid increment of 2 and the rear anchor at x 6, this gives 1 + 3 = 4.
        get { return (1 + Mathf.RoundToInt(this.rearAnchor.position.x / LocationGameEntity.GetWorldGridIncrement())); }
        set
        {
            Vector3 localPos = this.rearAnchor.localPosition;
            // Negative values clamp to 0, which puts the anchor at x 0.
            float num = Mathf.Max(value, 0);
            localPos.x = LocationGameEntity.GetWorldGridIncrement() * num;

            this.rearAnchor.localPosition = localPos;
        }
    }


    public void RevealWall()
    {
        Entity.ResetSeenState(true);
        PlayUISpecialEffect(new PartitionRevealUISpecialEffect(this));
    }
}
