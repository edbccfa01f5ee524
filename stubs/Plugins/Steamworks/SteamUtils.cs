// Stand-in for Steamworks.SteamUtils: the app id the client was started for.
namespace Steamworks
{
	/// <summary>
	/// Client utilities.
	/// </summary>
	public static class SteamUtils
	{
		public static AppId_t GetAppID()
		{
			return new AppId_t(SteamAPI.AppId);
		}
	}
}
