// Stand-in for UnityEngine.Event and UnityEngine.EventType: the GUI event being handled in OnGUI.
namespace UnityEngine
{
	/// <summary>Kinds of GUI events.</summary>
	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		MouseMove = 2,
		MouseDrag = 3,
		KeyDown = 4,
		KeyUp = 5,
		ScrollWheel = 6,
		Repaint = 7,
		Layout = 8,
	}

	/// <summary>
	/// A GUI event. <see cref="current"/> is a Layout event unless the host or a test sets another
	/// (e.g. a ScrollWheel with a delta); the engine loop puts back a Layout event at the end of each frame.
	/// </summary>
	public class Event
	{
		private static Event currentEvent = new Event();

		public static Event current
		{
			get { return currentEvent; }
			set { currentEvent = value ?? new Event(); }
		}

		public EventType type { get; set; } = EventType.Layout;

		/// <summary>Mouse movement (drag) or scroll amount of the event.</summary>
		public Vector2 delta { get; set; }
	}
}
