/// <summary>
/// Network-specific node connector that adds nothing to its base class.
/// </summary>
public class NetworkNodeConnectorGameEntity : NodeConnectorGameEntity
{
}
