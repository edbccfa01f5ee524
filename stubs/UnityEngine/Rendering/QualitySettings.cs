// Stand-in for UnityEngine.QualitySettings: graphics quality options held as settable state.
namespace UnityEngine
{
	/// <summary>Quality options the options menu and lighting read and write.</summary>
	public static class QualitySettings
	{
		public static int antiAliasing { get; set; }
		public static int vSyncCount { get; set; } = 1;
		public static int maxQueuedFrames { get; set; } = 2;
		public static int masterTextureLimit { get; set; }
		public static int shadowCascades { get; set; } = 2;
	}
}
