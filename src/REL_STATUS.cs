/// <summary>
/// Grades status as LOW, MED or HIGH, numbered zero to two.
/// </summary>
public enum REL_STATUS { LOW, MED, HIGH }
