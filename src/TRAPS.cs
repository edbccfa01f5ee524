/*
 * Lists eight trap kinds, from SUBSPACE at zero to SECURITY_OVERDRIVE.
 */
using UnityEngine;

public enum TRAPS
{
    SUBSPACE
    , ALARM
    , AMBUSH
    , LOCKDOWN
    , SELF_DESTRUCT
    , DARKNESS
    , POWER_DRAIN
    , SECURITY_OVERDRIVE

}
