/// <summary>
/// Labels equipment kinds such as pistols, rifles, beams, blasters, suits, shields, sensors and
/// traps, with NONE as zero.
/// </summary>
public enum EquipmentLabels
{
    NONE,
    STIM,
    PISTOL,
    KNIFE,
    AXE,
    WPN_SUIT,
    SENS_SUIT,
    SHIELD_SUIT,
    TECH_SUIT,
    SMALL_RIFLE,
    LG_RIFLE,
    SMALL_BEAM,
    LG_BEAM,
    SMALL_BLASTER,
    LG_BLASTER,
    SCATTER,
    PASSIVE_SHIELD,
    ACTIVE_SHIELD,
    HACK_TOOL,
    PASSIVE_SENSOR,
    ACTIVE_SENSOR,
    POWER_GENERATOR,
    TRAP
}
