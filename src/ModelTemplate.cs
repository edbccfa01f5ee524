/// <summary>
/// Empty abstract base shared by LocationTemplate and PartitionTemplate.
/// </summary>
public abstract class ModelTemplate
{
}
