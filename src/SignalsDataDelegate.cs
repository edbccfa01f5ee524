/// <summary>
/// Registers three named providers, audioSignal, videoSignal and dataSignal. Each returns
/// GlitchManager's strength for that signal type, read again every time it is called.
/// </summary>
public class SignalsDataDelegate : DataDelegate
{
    public override void InitialiseDataDelegates()
    {
        CreateDataDelegate("audioSignal", () =>
        {
            return GlitchManager.GetSignalStrength(GlitchManager.SignalTypes.Audio);
        }, false);

        CreateDataDelegate("videoSignal", () =>
        {
            return GlitchManager.GetSignalStrength(GlitchManager.SignalTypes.Video);
        }, false);

        CreateDataDelegate("dataSignal", () =>
        {
            return GlitchManager.GetSignalStrength(GlitchManager.SignalTypes.Data);
        }, false);
    }
}
