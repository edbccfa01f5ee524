/// <summary>
/// Splits pronouns into singular and plural groups, numbered zero and one.
/// </summary>
public enum PronounGroups
{
	SINGULAR,
	PLURAL

}
