// Stand-in for the Steamworks.NET value types the game uses: AppId_t, CGameID, EResult and the UserStatsReceived_t
// callback payload.
namespace Steamworks
{
	/// <summary>
	/// Result codes carried by callbacks.
	/// </summary>
	public enum EResult
	{
		k_EResultOK = 1,
		k_EResultFail = 2
	}

	/// <summary>
	/// An application id.
	/// </summary>
	public struct AppId_t
	{
		public uint m_AppId;

		public AppId_t(uint value)
		{
			m_AppId = value;
		}

		public static explicit operator AppId_t(uint value)
		{
			return new AppId_t(value);
		}

		public static explicit operator uint(AppId_t that)
		{
			return that.m_AppId;
		}
	}

	/// <summary>
	/// A 64-bit game id. For a plain application it is the app id in the low 24 bits, with the type and mod bits zero.
	/// </summary>
	public struct CGameID
	{
		public ulong m_GameID;

		public CGameID(ulong gameID)
		{
			m_GameID = gameID;
		}

		public CGameID(AppId_t appId)
		{
			m_GameID = appId.m_AppId & 0xFFFFFFUL;
		}

		public static explicit operator ulong(CGameID that)
		{
			return that.m_GameID;
		}

		public static explicit operator CGameID(ulong value)
		{
			return new CGameID(value);
		}
	}

	/// <summary>
	/// Delivered after SteamUserStats.RequestCurrentStats, once the user's stats are available.
	/// </summary>
	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}
}
