/// <summary>
/// Inline notes give the mission style each goal is used with.
/// </summary>
public enum MissionGoalTypes
{
    ENTER_ROOMS,
    KILL_ALL_PORTALS,
    KILL_ALL_ARTIFACTS,
    INVESTIGATE_ALL,
    KILL_THREATS, // defend or demolish
    KILL_SPECIFIC, // demolish
    ACCUMULATE_KNOWLEDGE, // investigate all
    RECOVER_LOG, // defend or demolish
    PURIFY // base mission to kill all portals, shoot their corpses
}
