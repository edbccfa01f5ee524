using UnityEngine;

/// <summary>
/// User interface object base class, any and all non-model UIs can be derived from this
/// </summary>
public class GenericUserInterfaceObject : UserInterfaceObject
{

}
