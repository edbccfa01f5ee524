/*
 * Shows a spinning 3D model for the equipment label of an artifact, and remembers which model was
 * shown for each world camera rotation. Static calls reach the single instance. Awake builds the
 * label-to-model lookup from serialized holders. Rotation events from CameraManager swap in the
 * model stored for the new rotation. Update spins the active model and saves its angle so the next
 * model starts at that angle.
 */
using UnityEngine;
using System.Collections.Generic;

using System.Linq;

public class EquipmentCamera : Singleton<EquipmentCamera>
{
    [System.Serializable]
    class EquipmentHolder
    {
        public EquipmentLabels EquipmentLabel;
        public GameObject EquipmentObject;
    }

    [SerializeField]
    EquipmentLabels currentEquipmentLabel;

    Quaternion currentRotation = Quaternion.identity;
    /// <summary>
    /// Index of the current world camera rotation, used as the key into worldRotationActiveItems.
    /// </summary>
    int currentWorldRotation = 0;
    
    [SerializeField]
    EquipmentHolder[] equipmentHolders;

    GameObject activeItem;
    /// <summary>
    /// Model shown at each camera rotation; the value may be null when the label had no model.
    /// </summary>
    Dictionary<int, GameObject> worldRotationActiveItems = new Dictionary<int, GameObject>();

    Dictionary<EquipmentLabels, GameObject> equipmentHolderDict;

    /// <summary>
    /// A null artifact is ignored. An unknown label leaves activeItem null through TryGetValue.
    /// Remove then Add replaces the entry, because Add alone throws on an existing key.
    /// </summary>
    public static void SetActiveEquipmentBasedOnArtifact(ArtifactGameModel artifact)
    {
        if (artifact != null)
        {
            if (Singleton<EquipmentCamera>.Instance.activeItem != null)
            {
                Singleton<EquipmentCamera>.Instance.activeItem.SetActive(false);
            }

            Singleton<EquipmentCamera>.Instance.currentEquipmentLabel = artifact.EquipmentLabel;
            Singleton<EquipmentCamera>.Instance.equipmentHolderDict.TryGetValue(Singleton<EquipmentCamera>.Instance.currentEquipmentLabel, out Singleton<EquipmentCamera>.Instance.activeItem);

            if (Singleton<EquipmentCamera>.Instance.activeItem != null)
            {
                Singleton<EquipmentCamera>.Instance.activeItem.transform.rotation = Singleton<EquipmentCamera>.Instance.currentRotation;
                Singleton<EquipmentCamera>.Instance.activeItem.SetActive(true);
            }

            Singleton<EquipmentCamera>.Instance.worldRotationActiveItems.Remove(Singleton<EquipmentCamera>.Instance.currentWorldRotation);
            Singleton<EquipmentCamera>.Instance.worldRotationActiveItems.Add(Singleton<EquipmentCamera>.Instance.currentWorldRotation, Singleton<EquipmentCamera>.Instance.activeItem);
        }

    }

    /// <summary>
    /// Hides the active model and forgets it for the current rotation only.
    /// </summary>
    public static void ClearActiveEquipment()
    {
        if (Singleton<EquipmentCamera>.Instance.activeItem != null)
        {
            Singleton<EquipmentCamera>.Instance.activeItem.SetActive(false);
        }

        Singleton<EquipmentCamera>.Instance.activeItem = null;
        Singleton<EquipmentCamera>.Instance.worldRotationActiveItems.Remove(Singleton<EquipmentCamera>.Instance.currentWorldRotation);
    }

    public static bool HasItemActive
    {
        get
        {
            return Singleton<EquipmentCamera>.Instance.activeItem != null;
        }
    }

    void Awake()
    {
        // ToDictionary throws if two holders share a label.
        equipmentHolderDict = equipmentHolders.ToDictionary(x => x.EquipmentLabel, y => y.EquipmentObject);
    }

    // Use this for initialization
    void Start ()
    {
        CameraManager.OnWorldCameraRotation += this.CameraManager_OnWorldCameraRotation;
    }

    private void CameraManager_OnWorldCameraRotation(int previousRotation, int newRotation)
    {
        currentWorldRotation = newRotation;

        // Rotation 1 keeps the current model; every other rotation hides it and shows the one
        // stored for the new rotation.
        if (newRotation != 1)
        {
            if (this.activeItem != null)
            {
                this.activeItem.SetActive(false);
            }

            // With no stored entry, TryGetValue sets activeItem to null, so nothing is shown.
            this.worldRotationActiveItems.TryGetValue(currentWorldRotation, out this.activeItem);
            if (this.activeItem != null)
            {
                this.activeItem.SetActive(true);
            }
        }
    }

    // Update is called once per frame
    void Update ()
    {
        if (this.activeItem != null)
        {
            // Spins 8 degrees per second about the local Y axis.
            this.activeItem.transform.Rotate(0f, 8f * Time.deltaTime, 0f);
            currentRotation = this.activeItem.transform.rotation;
        }

    }
}
