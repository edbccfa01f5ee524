/// <summary>
/// Names the first, second and third person perspectives, numbered zero to two.
/// </summary>
public enum PronounPerspectives { FIRST_PERSON, SECOND_PERSON, THIRD_PERSON}
