/// <summary>
/// A component in a template table.
/// </summary>
public interface ITemplate
{
	/// <summary>
	/// Returns false when the template data is unusable.
	/// </summary>
	bool Validate();

}
