/// <summary>
/// Provides the current time, the delta time and whether time is paused.
/// </summary>
public interface ITimeProvider
{
	float GetTime();
	float GetDeltaTime();

	bool Paused { get; }
}
