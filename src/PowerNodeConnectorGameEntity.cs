/// <summary>
/// Declares a distinct NodeConnectorGameEntity subtype with no members of its own.
/// </summary>
public class PowerNodeConnectorGameEntity : NodeConnectorGameEntity
{
	
}
