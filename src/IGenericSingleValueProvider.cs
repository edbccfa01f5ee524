/// <summary>
/// Servies can provide generic values. Typically used to share a single int or float.
/// </summary>
public interface IGenericSingleValueProvider<T>
{
	/// <summary>
	/// Returns the single shared value this service exposes.
	/// </summary>
	T GetSingleValue();
}
