/// <summary>
/// Lists hackable states, from NOT_HACKABLE at zero to REDUCE_POWER.
/// </summary>
public enum HackableStates
{
	NOT_HACKABLE,
	OPEN,
	CLOSED,
	FRIENDLY,
	NOT_FRIENDLY,
	BOOST_POWER,
	REDUCE_POWER
}
