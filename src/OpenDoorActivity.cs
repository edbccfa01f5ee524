/*
 * Opens a door for an agent, hacking it first when it is locked. OnStart either starts opening an
 * idle, closed, unlocked door or sets the door's unlock time. OnUpdate counts that time down while
 * the door is being manually hacked, unlocks and opens it when hacking stops, and returns true
 * once the door is Open.
 */
using UnityEngine;

public class OpenDoorActivity : Activity<AgentGameEntity>
{
    private DoorGameEntity door;
    private float previousTickTime;

    public OpenDoorActivity(DoorGameEntity targetDoor)
    {
        door = targetDoor;
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = true;
        delay = 0f;
        startDelay = 0f;
    }

    public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        var doorInterface = door.GetComponent<DoorUserInterfaceObject>();
        // A door that is not closed, is animating or is already being hacked is left as it is, and
        // OnUpdate just waits for it to become Open.
        if (door.DoorState == DoorGameEntity.DoorStates.Closed && !doorInterface.IsAnimating && !door.IsBeingManuallyHacked)
        {
            var deadnaut = activityTarget as DeadnautAgentGameEntity;
            if (!door.IsLocked)
            {
                if (deadnaut != null)
                {
                    deadnaut.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().ShowRingProgressBarForSeconds(doorInterface.DoorTime + 0.15f);
                    door.SetInteractingDeadnaut(deadnaut);
                }

                doorInterface.SwitchDoorState(false);
                return;
            }

            // The unlock time is never below 0.1.
            var unlockTime = Mathf.Max(0.1f, NetworkNodeGameEntity.CalculateHackChallengeStartingTime(door, deadnaut));
            door.SetUnlockTime(unlockTime);
        }
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // Read before the countdown can unlock the door, so a door unlocked during this update
        // still counts as hacked below.
        var wasLocked = door.IsLocked;
        // previousTickTime is zero on the first update, so counting starts from the second. For
        // example, an unlock time of 1.0 with updates at 5.0 and 5.3 leaves 0.7.
        if (door.IsBeingManuallyHacked && previousTickTime > 0f)
        {
            var unlockTime = door.UnlockTime;
            unlockTime = Mathf.Max(0f, unlockTime - (time - previousTickTime));
            door.SetUnlockTime(unlockTime);
            // If the door no longer reports a manual hack once the new time is set, it is unlocked
            // and opened.
            if (!door.IsBeingManuallyHacked)
            {
                door.ManuallyUnlockDoor();
                door.GetUserInterfaceObject<DoorUserInterfaceObject>().SwitchDoorState(false);
                if (activityTarget is DeadnautAgentGameEntity)
                {
                    door.SetLastInteractionTimestamp(time);
                }
            }
        }

        previousTickTime = time;

        if (door.DoorState == DoorGameEntity.DoorStates.Open)
        {
            if (activityTarget is DeadnautAgentGameEntity)
            {
                door.SetLastInteractionTimestamp(time);
                if (wasLocked)
                {
                    DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(activityTarget.GetGameModel<AgentGameModel>(), StatTracker.Stats.DOORS_HACKED, 1f);
                }
            }

            return true;
        }

        return false;
    }

    public override void OnRemove(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget)
    {
        // A door still mid-hack has its unlock time reset to zero when this activity is removed.
        if (door.IsBeingManuallyHacked)
        {
            door.SetUnlockTime(0f);
        }
    }
}
