/// <summary>
/// Lists five pronoun forms: subject, object, possessive, reflexive and possessive adjective.
/// </summary>
public enum PronounTypes
{
	SUBJECT,
	OBJECT,
	POSSESSIVE,
	REFLEXIVE,
	POSSESSIVE_ADJECTIVE
}
