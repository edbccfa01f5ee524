/*
 * Holds the build flavour and version string set in the Unity inspector and exposes them as static
 * properties through the singleton instance. The update and news queries fetch an XML feed on
 * first use and cache its version and message text in instance fields. While the fetch keeps
 * failing, each query retries it, up to three failed attempts, after which the cached nulls stand.
 * Demo, GOG, Desura and Steam builds skip the update check, and GOG builds also get no server
 * message.
 */
using UnityEngine;
using System;
using System.Net;
using System.Xml;

public class Game : Singleton<Game> {
    public enum Builds {
        Debug,
        Test,
        Marketing,
        TechDemo,
        Demo,
        Standalone,
        GOG,
        Steam,
        Desura}

    [SerializeField]
    [TextArea(2, 4)]
    private string version = "QA BUILD - NOT FOR DISTRIBUTION";
    [SerializeField]
    private Builds build = Builds.Test;
    [SerializeField]
    private string updateFeedAddress = "http://update.example/deadnaut/updates.xml";

    private bool doneServerCheck;
    private int serverCheckFailCount;

    private string updateVersion;
    private string remoteMessage;

    void Start() {
        // isRetail is static but is set only here, so IsRetail reads false until Start has run;
        // for example, TechDemo, Demo and Standalone count as retail.
        isRetail = build != Builds.Debug && build != Builds.Test && build != Builds.Marketing;
    }

    #region Is Retail

    private static bool isRetail;

    public static bool IsRetail {
        get {
            return isRetail;
        }
    }

    #endregion

    #region Version

    public static String Version {
        get {
            return Instance.version;
        }
    }

	public static Builds Build {
		get {
			return Instance.build;
		}
	}
	
	/// <summary>
	/// IsRetail is computed only in Start, so changing the build here later does not change it.
	/// </summary>
	public static void SetBuild(Builds toBuild) {
		Instance.build = toBuild;
	}
	
    public static String LatestVersion {
        get {
            if(Build == Builds.Demo || Build == Builds.GOG || Build == Builds.Desura || Build == Builds.Steam) { //Don't check for update when project is final version
                return Version;
            }

            // The first access does a blocking load of the feed; the result is null if the feed
            // had no version node or every attempt failed.
            Instance.CheckWithServer();
            return Instance.updateVersion;
        }
    }

    #endregion

    #region Server Message

    public static String ServerMessage {
        get {
            if(Build == Builds.GOG) {
                return null;
            }
            Instance.CheckWithServer();
            return Instance.remoteMessage;
        }
    }

    public static bool IsNewsAvailable() { //Returns true only once, for each new unique message
        // Every read of ServerMessage may retry the server check while it has not yet succeeded.
        if(String.IsNullOrEmpty(ServerMessage)) {
            return false;
        }     
        // The last message shown is kept in PlayerPrefs, so it persists across sessions; exact
        // string equality decides, so any change to the text counts as new news.
        var lastMsg = PlayerPrefs.GetString("LastServerMessage");
        if(!String.IsNullOrEmpty(lastMsg) && lastMsg == ServerMessage) {
            return false;
        }
        PlayerPrefs.SetString("LastServerMessage", ServerMessage);
        PlayerPrefs.Save();
        return true;
    }


    #endregion

    //======== Update Check ==========
    public static bool IsUpdateAvailable() {
        if(Build == Builds.Demo || Build == Builds.GOG || Build == Builds.Desura || Build == Builds.Steam) { //Don't check for update when project is final version
            return false;
        }
        Instance.CheckWithServer();
        // This is plain string inequality, not a version ordering, so a feed version of "1.2"
        // against a local "1.3" still reports an update.
        return LatestVersion != null && LatestVersion != Version;
    }

    private void CheckWithServer() {
        if(doneServerCheck) { //Only check once
            return;
        }
        try {
            //Disable proxy, for when using corp wifi
            WebRequest.DefaultWebProxy = null;
            XmlDocument xDoc = new XmlDocument();
            // With no resolver, the loader will not fetch DTDs or external entities that the feed
            // refers to.
            xDoc.XmlResolver = null;
            xDoc.Load(updateFeedAddress);
            // These are absolute paths, so the root element must be named application; a missing
            // node leaves its field null.
            XmlNode cvNode = xDoc.SelectSingleNode("/application/version");
            if(cvNode != null) {
                updateVersion = cvNode.InnerText;
            }
            XmlNode messageNode = xDoc.SelectSingleNode("/application/message");
            if(messageNode != null) {
                remoteMessage = messageNode.InnerText;
            }
            // The check is marked done on any successful load and parse, even when neither node
            // was found.
            doneServerCheck = true;
        } catch(Exception e) {//Error checking for update
            Debug.Log("Online check for update failed.");
            Debug.Log(e);
            serverCheckFailCount++;
            // Before the third failure, every property access tries the network again; after it,
            // the check stops for the rest of the run.
            if(serverCheckFailCount >= 3) {
                doneServerCheck = true;
            }
        }
    }
}
