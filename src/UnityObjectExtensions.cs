using UnityEngine;

public static class UnityObjectExtensions
{
    /// <summary>
    /// Check if the given Object has been destroyed.
    /// This check is necessary as UnityEngine.Object type overrides the '==' operator which returns true upon actual destruction.
    /// </summary>
    /// 
    /// <param name='obj'>
    /// The object to check
    /// </param>
    /// 
    /// <returns>
    /// A bool indicating whether or not the object has officially been destroyed
    /// </returns>
    /// 
    /// <seealso href="http://wiki.unity3d.com/index.php/IsDestroyed">http://wiki.unity3d.com/index.php/IsDestroyed</seealso>
    public static bool IsDestroyed(this Object obj)
    {
        // Equals(null) uses Unity's object comparison, so this is true both for a destroyed object
        // and for a null-valued wrapper; a plain null reference throws instead.
        return obj.Equals(null);
    }

}
