/*
 * An empty UI object placed on each door hatch to expose its renderer and material effects.
 */
using UnityEngine;

public class DoorHatchUserInterfaceObject : UserInterfaceObject
{
    
}
