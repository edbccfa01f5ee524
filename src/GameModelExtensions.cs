public static class GameModelExtensions
{
    /// <summary>
    /// The entity of type T that shows this model, or null when there is none.
    /// </summary>
    public static T ModelToEntity<T>(this GameModel model) where T : GameEntity
    {
        return EntityManager.ModelToEntity<T>(model);
    }
}
