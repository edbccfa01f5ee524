/// <summary>
/// Lists three chat tones, running from DISTRESSED through NEUTRAL to CALM.
/// </summary>
public enum ChatTones
{
	DISTRESSED,
	NEUTRAL,
	CALM
}
