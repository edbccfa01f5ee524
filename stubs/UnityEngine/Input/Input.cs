// Stand-in for UnityEngine.Input: keyboard, mouse and axis state that the host or a test sets; with nothing
// set it reports no input.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Player input. Nothing is read from a device: SetKey, SetMouseButton, SetMousePosition, SetAxis and
	/// SetInputString feed it. A key or button that goes down (up) reports GetKeyDown (GetKeyUp) until the end of
	/// the frame, when the engine loop calls <see cref="EndFrame"/>.
	/// </summary>
	public static class Input
	{
		private const int MouseButtons = 7;

		private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> pressedThisFrame = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> releasedThisFrame = new HashSet<KeyCode>();
		private static readonly bool[] buttonHeld = new bool[MouseButtons];
		private static readonly bool[] buttonPressedThisFrame = new bool[MouseButtons];
		private static readonly bool[] buttonReleasedThisFrame = new bool[MouseButtons];
		private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		private static string typed = string.Empty;
		private static Vector3 mouse;

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return pressedThisFrame.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return releasedThisFrame.Contains(key); }

		public static bool GetMouseButton(int button) { return ValidButton(button) && buttonHeld[button]; }
		public static bool GetMouseButtonDown(int button) { return ValidButton(button) && buttonPressedThisFrame[button]; }
		public static bool GetMouseButtonUp(int button) { return ValidButton(button) && buttonReleasedThisFrame[button]; }

		/// <summary>The mouse in screen pixels from the bottom-left; z is 0.</summary>
		public static Vector3 mousePosition { get { return mouse; } }

		/// <summary>An axis value; 0 for an axis never set.</summary>
		public static float GetAxis(string axisName)
		{
			float value;
			return axisName != null && axes.TryGetValue(axisName, out value) ? value : 0f;
		}

		/// <summary>True while any key or mouse button is held.</summary>
		public static bool anyKey
		{
			get
			{
				if (held.Count > 0) return true;
				for (int i = 0; i < MouseButtons; i++) if (buttonHeld[i]) return true;
				return false;
			}
		}

		/// <summary>True in the frame any key or mouse button went down.</summary>
		public static bool anyKeyDown
		{
			get
			{
				if (pressedThisFrame.Count > 0) return true;
				for (int i = 0; i < MouseButtons; i++) if (buttonPressedThisFrame[i]) return true;
				return false;
			}
		}

		/// <summary>The characters typed this frame.</summary>
		public static string inputString { get { return typed; } }

		// ---- Host and test API ----

		/// <summary>Presses (true) or releases (false) a key.</summary>
		public static void SetKey(KeyCode key, bool down)
		{
			if (down)
			{
				if (held.Add(key)) pressedThisFrame.Add(key);
			}
			else if (held.Remove(key))
			{
				releasedThisFrame.Add(key);
			}
		}

		/// <summary>Presses (true) or releases (false) a mouse button (0 left, 1 right, 2 middle).</summary>
		public static void SetMouseButton(int button, bool down)
		{
			if (!ValidButton(button)) return;
			if (down && !buttonHeld[button]) buttonPressedThisFrame[button] = true;
			if (!down && buttonHeld[button]) buttonReleasedThisFrame[button] = true;
			buttonHeld[button] = down;
		}

		public static void SetMousePosition(Vector3 position) { mouse = position; }

		/// <summary>Sets an axis ("Horizontal", "Vertical", "Mouse X"...). Axes named "Mouse ..." are per-frame
		/// movements and go back to 0 at the end of the frame; the others keep their value.</summary>
		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

		/// <summary>Characters typed this frame (added to what was typed already this frame).</summary>
		public static void SetInputString(string text) { typed += text ?? string.Empty; }

		/// <summary>
		/// Called by the engine loop at the end of every frame: the went-down/went-up states, the typed text,
		/// the mouse movement axes and the GUI event are for one frame only.
		/// </summary>
		public static void EndFrame()
		{
			pressedThisFrame.Clear();
			releasedThisFrame.Clear();
			for (int i = 0; i < MouseButtons; i++)
			{
				buttonPressedThisFrame[i] = false;
				buttonReleasedThisFrame[i] = false;
			}
			typed = string.Empty;
			var mouseAxes = new List<string>();
			foreach (string name in axes.Keys) if (name.StartsWith("Mouse ")) mouseAxes.Add(name);
			foreach (string name in mouseAxes) axes[name] = 0f;
			Event.current = new Event();
		}

		/// <summary>Releases everything and clears all input state, with no up events.</summary>
		public static void Reset()
		{
			held.Clear();
			pressedThisFrame.Clear();
			releasedThisFrame.Clear();
			for (int i = 0; i < MouseButtons; i++)
			{
				buttonHeld[i] = false;
				buttonPressedThisFrame[i] = false;
				buttonReleasedThisFrame[i] = false;
			}
			axes.Clear();
			typed = string.Empty;
			mouse = default(Vector3);
			Event.current = new Event();
		}

		private static bool ValidButton(int button) { return button >= 0 && button < MouseButtons; }
	}
}
