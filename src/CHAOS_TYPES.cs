/// <summary>
/// Lists three chaos kinds, FLAW, REL_EVENT and TRAP, numbered zero to two.
/// </summary>
public enum CHAOS_TYPES { FLAW, REL_EVENT, TRAP }
