/*
 * Concrete Encounter subtype that adds no members, so it behaves exactly like Encounter.
 */
namespace Combat
{
    public class DefaultEncounter : Encounter
    {
    }
}
