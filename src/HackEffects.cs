/// <summary>
/// Lists four hack effect kinds, from TRAVEL_SPEED to TROJAN_STRENGTH.
/// </summary>
public enum HackEffects
{
	TRAVEL_SPEED,
	FIREWALL_STRENGTH,
	SCRAMBLE_POWER,
	TROJAN_STRENGTH
}
