/// <summary>
/// Declares a single Initialise call that returns a boolean result.
/// </summary>
public interface ITemplateManager
{
	bool Initialise();
}
