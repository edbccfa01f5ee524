/*
 * Shows the game version on the attached label as "V" plus Game.Version, adding " (outdated)" when
 * an update is available.
 */
using UnityEngine;

public class VersionTextUpdater : MonoBehaviourBase {
	void Start()
	{
        if (Game.IsUpdateAvailable())
        {
            GetComponent<LabelViewControl>().Text = "V" + Game.Version + " (outdated)";
        }
        else
        {
            GetComponent<LabelViewControl>().Text = "V" + Game.Version;
        }
    }
	
}
