/// <summary>
/// Lists ten peripheral mission kinds, from CARGO_DROP to ORDER_INVESTIGATE.
/// </summary>
public enum PeripheralMissionTypes
{
    CARGO_DROP,
    CARGO_PICKUP,
    DISTRESS_PASSIVE,
    DISTRESS_ACTIVE,
    CREW_TRANSFER,
    TECH_DELIVER,
    CRASH_SITE,
    POD_DISCOVER,
    UNDER_ATTACK,
    ORDER_INVESTIGATE
}
