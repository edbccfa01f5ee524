/*
 * Groups view controls under named popup keys set in the inspector. Awake builds a name lookup,
 * and SetupPopupContainer deactivates every control in every group before activating the requested
 * group. Duplicate names make ToDictionary throw, and an unknown key throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PopupUIHolder : MonoBehaviourBase
{
    [Serializable]
    class PopupContainer 
    {
        public string Name;
        public ViewControl[] ViewControls;
    }

    Dictionary<string, ViewControl[]> popupContainerDict;

    [SerializeField]
    PopupContainer [] popupContainers;

    public void SetupPopupContainer(string popupKey)
    {
        popupContainerDict.ForEach(x => x.Value.ForEach(y => y.gameObject.SetActive(false)));
        popupContainerDict[popupKey].ForEach(x => x.gameObject.SetActive(true));
    }

    void Awake()
    {
        popupContainerDict = popupContainers.ToDictionary(x => x.Name, x => x.ViewControls);
    }
}
