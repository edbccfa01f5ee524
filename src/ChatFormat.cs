/// <summary>
/// These define whether we are generating a message for a character, crew log or library archive, or a backstory training element.
/// </summary>
public enum ChatFormat
{
	/// <summary>
	/// Selects the output context a generated message is written for.
	/// </summary>
	CHATTER
		,CREWLOG
		, LIBRARY
		, BACKSTORY

}
