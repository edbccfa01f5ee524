using UnityEngine;

/// <summary>
/// Marks the course as plotted, hides this button and returns the MFD to the Mission screen.
/// </summary>
public class PlotCourseButton : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		TransitionManager.MarkCourseAsPlotted();

		// Hide the button!
		LibraryWorldControl.HidePlotCourseButton();

		// Flick back to the Mission screen!
		MFDWorldControl.SetActiveMFDMode(MFDWorldControl.MFDModes.Mission, true);

		UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
	}
}
