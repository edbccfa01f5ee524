/// <summary>
/// Crew flaws. Each one has a matching ANTAG_FLAW_ entry in ChatType, so renaming or adding a flaw
/// must be mirrored there.
/// </summary>
public enum FLAWS
{
   STIMULATED // this guy just has a hard time with people/tech
   , ATTENTION_SEEKER // horny, daring and unsubtle. Makes a mess.
   , SIGNAL_TO_NOISE // unfocused, short-sighted
   , SELECTIVE_DEAFNESS // hard to predict
   , MEMORY_LAPSE // The opposite/opaque version
   , SHORT_CIRCUIT // considered abstract; annoying, sloppy/ affects other's ability to perceive
   , SIPHON // considered abstract; stealing items, corner cutting, plotting. Makes a mess
   , SUSPICION //  influences others to play a version of AITraitor on the ship.
   , BAD_VIBES // damage table for allies/monsters
   , PORCELAIN // Already recognised in the game, we give her the Computer Plays Mad Libs flaw.


}
