public static class ObjectExtensions
{
    /// <summary>
    /// The extension form of MonoBehaviourBase.IsNullOrDestroyed: true for null, for a destroyed
    /// engine object and for anything that is not an engine object.
    /// </summary>
    public static bool IsNullOrDestroyed(this object obj)
    {
        return MonoBehaviourBase.IsNullOrDestroyed(obj);
    }
}
