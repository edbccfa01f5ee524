/// <summary>
/// Qualifiers for any relative description of fairly consistent stats, often applied to low/med/high object variations.
/// </summary>
public enum RelativeDescriptionQualifiers
{
	/// <summary>
	/// VARIES covers objects whose stats do not fit a single level.
	/// </summary>
	HIGH, // a simple high level description
	MED,
	LOW,
	VARIES,
}
