using System.Collections.Generic;

public static class Watcher {
	public class WatcherMessage {
		public object obj;
		public bool bold;
		public TextColours colour = TextColours.White;

		public WatcherMessage(object o, bool b, TextColours c) {
			obj = o;
			bold = b;
			colour = c;
		}
	}
	public enum TextColours {
		Cyan, Black, Blue, Brown, DarkBlue, Green, Grey, LightBlue, Lime, Magenta, Maroon, 
		Navy, Orange, Olive, Purple, Red, Silver, Teal, White, Yellow
	}

	public static Queue<WatcherMessage> QueuedMessages = new Queue<WatcherMessage>(32);

	public static void Log (object obj, TextColours colour = TextColours.White, bool bold = false) {
		#if DEVELOPMENT_BUILD || UNITY_EDITOR
		QueuedMessages.Enqueue(new WatcherMessage(obj, bold, colour));
		#endif
	}
}
