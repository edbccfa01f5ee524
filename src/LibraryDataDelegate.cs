using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// A data delegate class providing properties bound to UI elements in the library game state.
/// </summary>
public class LibraryDataDelegate : DataDelegate {
    private StringBuilder stringBuilder = new StringBuilder(512);
    /// <summary>
    /// Static, so every instance of this delegate shares it. It holds one generated clone report
    /// per living deadnaut, so the random text does not change each time the binding is evaluated.
    /// An entry stays until GetCloneReport sees that same deadnaut dead again.
    /// </summary>
    private static Dictionary<DeadnautAgentGameModel, string> lastCloneReport = new Dictionary<DeadnautAgentGameModel, string>(); // Caches the report.

    /// <summary>
    /// Initialise all data delegates.
    /// </summary>
    public override void InitialiseDataDelegates() {
        // Both helpers read CurrentDomain on every call, so the bindings follow whichever domain
        // and campaign are current when evaluated.
        System.Func<KnowledgeManager> km = () => {
            return DomainGameEntity.CurrentDomain.KnowledgeManager;
        };
        System.Func<Texture2D> locationSnapshot = () => {
            // The mission is looked up by ActiveLocationIndex, so that index must also be valid
            // for the campaign's mission list.
            return LocationUserInterfaceObject.GetLocationHullSnapshot(DomainGameEntity.CurrentDomain.CurrentCampaign.Missions[LibraryWorldControl.ActiveLocationIndex].Location);
        };

		/// <summary>
		/// Returns the top hull snapshot for the active mission.
		/// </summary>
        CreateDataDelegate<Texture2D>( "hullTopTexture", () =>
			{
                return locationSnapshot();
			}, false );

        /// <summary>
        /// Returns a 'no interior scan' string if the hull snapshot is null.
        /// </summary>
        CreateDataDelegate<string>("locationNoScan", () => {
            // An empty string hides the notice when a hull snapshot exists.
            return locationSnapshot() == null ? "SHIP INTERIOR SCAN IS\nNOT AVAILABLE" : "";
        }, false);

		/// <summary>
		/// Returns the hull name for the selected location.
		/// </summary>
		CreateDataDelegate<string>( "shipName", () =>
			{
				return GetLocationKnowledge().ShipName;
			}, false );

		/// <summary>
		/// Returns the ship type and class for the selected location.
		/// </summary>
		CreateDataDelegate<string>( "shipKnowledge", () =>
			{
				return GetShipKnowledge( GetLocationKnowledge() );
			}, false );

		/// <summary>
		/// Returns the room knowledge for the ship at position X in the locations collection.
		/// </summary>
		CreateDataDelegate<string>( "shipRooms", () =>
			{
                return GetShipRooms(GetLocationKnowledge());
			}, false );

		/// <summary>
		/// The normalised watcher security level of the location at position X in the locations collection.
		/// </summary>
		CreateDataDelegate<float>( "watcherSecurity", () =>
			{
                return GetSecurity(PlacesTemplateManager.SecurityFactors.WATCHER_POWER, GetLocationKnowledge());
			}, false );

		/// <summary>
		/// The normalised sentinel security level of the location at index X in the locations collection.
		/// </summary>
		CreateDataDelegate<float>( "sentinelSecurity", () =>
			{
                return GetSecurity(PlacesTemplateManager.SecurityFactors.SENTINEL_POWER, GetLocationKnowledge());
			}, false );

		/// <summary>
		/// The normalised signal security level of the location at index X in the locations collection.
		/// </summary>
		CreateDataDelegate<float>( "signalSecurity", () =>
			{
                return GetSecurity(PlacesTemplateManager.SecurityFactors.SIGNAL_DAMP, GetLocationKnowledge());
			}, false );

		/// <summary>
		/// The normalised door security level of the location at index X in the locations collection.
		/// </summary>
		CreateDataDelegate<float>( "doorSecurity", () =>
			{
                return GetSecurity(PlacesTemplateManager.SecurityFactors.DOOR_LOCKS, GetLocationKnowledge());
			}, false );

		/// <summary>
		/// The normalised light power level of the location at index X in the locations collection.
		/// </summary>
		CreateDataDelegate<float>( "lightPower", () =>
			{
                return GetPower(PlacesTemplateManager.PowerFactors.LIGHTS, GetLocationKnowledge());
			}, false );

		/// <summary>
		/// The normalised security power level of the location at index X in the locations collection.
		/// </summary>
		CreateDataDelegate<float>( "securityPower", () =>
			{
                return GetPower(PlacesTemplateManager.PowerFactors.SECURITY, GetLocationKnowledge());
			}, false );

		/// <summary>
		/// The normalised reserve power level of the location at index X in the locations collection.
		/// </summary>
		CreateDataDelegate<float>( "reservePower", () =>
			{
                return GetPower(PlacesTemplateManager.PowerFactors.RESERVE, GetLocationKnowledge());
			}, false );

		/// <summary>
		/// The normalised atmosphere power level of the location at index X in the locations collection.
		/// </summary>
		CreateDataDelegate<float>( "lifeSupportPower", () =>
			{
                return GetPower(PlacesTemplateManager.PowerFactors.ATMOSPHERE, GetLocationKnowledge());
			}, false );

		/// <summary>
		/// The title of the mission selected in the mission menu.
		/// </summary>
		CreateDataDelegate<string>( "missionTitle", () =>
			{
				return GetMissionKnowledge().MissionName;
			}, false );

		/// <summary>
		/// The date of the mission selected in the mission menu.
		/// </summary>
		CreateDataDelegate<string>( "missionDate", () =>
			{
				// Value is read from DeadnautDiscoverDate, so the mission must have a discover
				// date when this binding is shown. The format is year.month.day.
				return GetMissionKnowledge().DeadnautDiscoverDate.Value.ToString("yyyy.MM.dd");
			}, false );

		/// <summary>
		/// Return the briefing for the selected mission.
		/// </summary>
		CreateDataDelegate<string>( "missionBriefing", () =>
			{
				// Leading and trailing whitespace is removed from the briefing before display.
				return GetMissionKnowledge().Briefing.Trim();
			}, false );

		/// <summary>
		/// Return the chat log for the selected mission. Only the last 64 records are returned.
		/// </summary>
		CreateDataDelegate<string>( "missionChatLog", () =>
			{
                List<string> txLog = GetMissionKnowledge().Transcript;
                const int maxMessages = 64;

                // An empty transcript returns a message instead of an empty string.
                if (txLog.Count == 0)
                    return "No transcript is currently available for this mission.";

                // Shows at most the last 64 entries. For example, 100 entries give start 36, so
                // entries 36 to 99 are shown. With 64 or fewer entries, start is 0 and no header
                // is added.
                int start = Mathf.Max(0, txLog.Count - maxMessages);
                // The builder is the shared instance field, so it is cleared before use. The
                // string must be taken before any other binding resets it.
                stringBuilder.Length = 0;
                if (start > 0)
                {
                    stringBuilder.Append("<b>... LAST 64 RECORDS ONLY ...</b>\n");
                }
                for (var i = start; i < txLog.Count; i++)
                {
                    stringBuilder.Append(txLog[i]);
                    // Newlines go only between entries, so the text has no trailing blank line.
                    if (i != txLog.Count - 1)
                        stringBuilder.Append("\n");
                }

                return stringBuilder.ToString();
			}, false );

		/// <summary>
		/// Returns the threat base description for the threat at position X
		/// in the threats knowledge collection.
		/// </summary>
		CreateDataDelegate<string>( "threatBaseDescription", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                // A null or empty description falls back to the fixed message.
                if(knowledge == null || string.IsNullOrEmpty(knowledge.CharacteristicDescription))
                    return "No information available.";
                return string.Format("{0}", knowledge.CharacteristicDescription);
			}, false );

		/// <summary>
		/// Returns the threat attributes description for the threat at position X
		/// in the threats knowledge collection.
		/// </summary>
		CreateDataDelegate<string>( "threatAttributes", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if(knowledge == null || string.IsNullOrEmpty(knowledge.AttributesDescription))
                    return "No information available.";
                return knowledge.AttributesDescription;
			}, false );

        // Attack, armour, resistance and effect values are divided by 10 for display. For example,
        // a penetration of 7 shows 0.7.
        float threatAttackDefenseModifier = 10f;
        // Detection and stealth values are divided by 25 for display. For example, a detection of
        // 50 shows 2.0.
        float threatStealthDetectionModifier = 25.0f;

        // Wraps text in a grey colour tag. Labels for stats the threat lacks are shown grey, while
        // known stats use plain text.
        System.Func<string, string> formatLabel = (x) => { return string.Format("<#666666>{0}</color>", x); };

		/// <summary>
		/// Returns the threat detection optical label for the threat at position X
		/// in the threats knowledge collection.
		/// </summary>
		CreateDataDelegate<string>( "threatDetectionOpticalLabel", () =>
			{
                // Every label binding below follows the same rule. If there is no threat, no
                // dictionary, or no entry for the key, the label is grey. Otherwise it is plain.
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Detection == null)
                {
                    return formatLabel("Optical");
                }
                if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.OPTICAL))
                    return formatLabel("Optical");
                else
                    return "Optical";
			}, false );

        /// <summary>
        /// Returns the threat detection optical value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatDetectionOptical", () =>
        {
            // Every value binding below returns -1 when there is no threat, no dictionary, or no
            // entry for the key. This keeps "unknown" apart from a real 0.
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Detection == null)
            {
                return -1.0f;
            }
            if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.OPTICAL))
                return -1.0f;

            // 25 is the detection/stealth divisor. For example, 50 becomes 2.0.
            return knowledge.Detection[ArtifactTemplateManager.DetectionTypes.OPTICAL] / threatStealthDetectionModifier;
        }, false);

        /// <summary>
        /// Returns the threat detection thermal label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatDetectionThermalLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Detection == null)
                {
                    return formatLabel("Thermal");
                }
                if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.THERMAL))
                    return formatLabel("Thermal");
                else
                    return "Thermal";
			}, false );

        /// <summary>
        /// Returns the threat detection thermal value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatDetectionThermal", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Detection == null)
            {
                return -1.0f;
            }
            if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.THERMAL))
                return -1.0f;

            return knowledge.Detection[ArtifactTemplateManager.DetectionTypes.THERMAL] / threatStealthDetectionModifier;
        }, false);

        /// <summary>
        /// Returns the threat detection sound label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatDetectionSoundLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Detection == null)
                {
                    return formatLabel("Sound");
                }
                if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.SOUND))
                    return formatLabel("Sound");
                else
                    return "Sound";
			}, false );

        /// <summary>
        /// Returns the threat detection sound value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatDetectionSound", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Detection == null)
            {
                return -1.0f;
            }
            if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.SOUND))
                return -1.0f;

            return knowledge.Detection[ArtifactTemplateManager.DetectionTypes.SOUND] / threatStealthDetectionModifier;
        }, false);

        /// <summary>
        /// Returns the threat detection scent label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatDetectionScentLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Detection == null)
                {
                    return formatLabel("Scent");
                }
                if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.SCENT))
                    return formatLabel("Scent");
                else
                    return "Scent";
			}, false );

        /// <summary>
        /// Returns the threat detection scent value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatDetectionScent", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Detection == null)
            {
                return -1.0f;
            }
            if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.SCENT))
                return -1.0f;

            return knowledge.Detection[ArtifactTemplateManager.DetectionTypes.SCENT] / threatStealthDetectionModifier;
        }, false);

        /// <summary>
        /// Returns the threat detection radio label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatDetectionRadioLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Detection == null)
                {
                    return formatLabel("Radio");
                }
                if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.RADIO))
                    return formatLabel("Radio");
                else
                    return "Radio";
			}, false );

        /// <summary>
        /// Returns the threat detection radio value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatDetectionRadio", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Detection == null)
            {
                return -1.0f;
            }
            if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.RADIO))
                return -1.0f;

            return knowledge.Detection[ArtifactTemplateManager.DetectionTypes.RADIO] / threatStealthDetectionModifier;
        }, false);

        /// <summary>
        /// Returns the threat detection spectral label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatDetectionSpectralLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Detection == null)
                {
                    return formatLabel("Spectral");
                }
                if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.SPECTRAL))
                    return formatLabel("Spectral");
                else
                    return "Spectral";
			}, false );

        /// <summary>
        /// Returns the threat detection spectral value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatDetectionSpectral", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Detection == null)
            {
                return -1.0f;
            }
            if (!knowledge.Detection.ContainsKey(ArtifactTemplateManager.DetectionTypes.SPECTRAL))
                return -1.0f;

            return knowledge.Detection[ArtifactTemplateManager.DetectionTypes.SPECTRAL] / threatStealthDetectionModifier;
        }, false);

        /// <summary>
        /// Returns the threat stealth optical label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatStealthOpticalLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Stealth == null)
                {
                    return formatLabel("Optical");
                }
                if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.OPTICAL))
                    return formatLabel("Optical");
                else
                    return "Optical";

			}, false );

        /// <summary>
        /// Returns the threat stealth optical value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatStealthOptical", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Stealth == null)
            {
                return -1.0f;
            }
            if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.OPTICAL))
                return -1.0f;

            return knowledge.Stealth[ArtifactTemplateManager.DetectionTypes.OPTICAL] / threatStealthDetectionModifier;

        }, false);

        /// <summary>
        /// Returns the threat stealth thermal for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatStealthThermalLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Stealth == null)
                {
                    return formatLabel("Thermal");
                }
                if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.THERMAL))
                    return formatLabel("Thermal");
                else
                    return "Thermal";

			}, false );

        /// <summary>
        /// Returns the threat stealth thermal for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatStealthThermal", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Stealth == null)
            {
                return -1.0f;
            }
            if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.THERMAL))
                return -1.0f;

            return knowledge.Stealth[ArtifactTemplateManager.DetectionTypes.THERMAL] / threatStealthDetectionModifier;
        }, false);

        /// <summary>
        /// Returns the threat stealth sound label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatStealthSoundLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Stealth == null)
                {
                    return formatLabel("Sound");
                }
                if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.SOUND))
                    return formatLabel("Sound");
                else
                    return "Sound";

			}, false );

        /// <summary>
        /// Returns the threat stealth sound for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatStealthSound", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Stealth == null)
            {
                return -1.0f;
            }
            if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.SOUND))
                return -1.0f;

            return knowledge.Stealth[ArtifactTemplateManager.DetectionTypes.SOUND] / threatStealthDetectionModifier;

        }, false);

        /// <summary>
        /// Returns the threat stealth scent for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatStealthScentLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Stealth == null)
                {
                    return formatLabel("Scent");
                }
                if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.SCENT))
                    return formatLabel("Scent");
                else
                    return "Scent";

			}, false );

        /// <summary>
        /// Returns the threat stealth scent for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatStealthScent", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Stealth == null)
            {
                return -1.0f;
            }
            if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.SCENT))
                return -1.0f;

            return knowledge.Stealth[ArtifactTemplateManager.DetectionTypes.SCENT] / threatStealthDetectionModifier;

        }, false);

        /// <summary>
        /// Returns the threat stealth radio label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatStealthRadioLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Stealth == null)
                {
                    return formatLabel("Radio");
                }
                if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.RADIO))
                    return formatLabel("Radio");
                else
                    return "Radio";

			}, false );

        /// <summary>
        /// Returns the threat stealth radio for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatStealthRadio", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Stealth == null)
            {
                return -1.0f;
            }
            if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.RADIO))
                return -1.0f;

            return knowledge.Stealth[ArtifactTemplateManager.DetectionTypes.RADIO] / threatStealthDetectionModifier;

        }, false);

        /// <summary>
        /// Returns the threat stealth spectral label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatStealthSpectralLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Stealth == null)
                {
                    return formatLabel("Spectral");
                }
                if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.SPECTRAL))
                    return formatLabel("Spectral");
                else
                    return "Spectral";

			}, false );

        /// <summary>
        /// Returns the threat stealth spectral for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatStealthSpectral", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Stealth == null)
            {
                return -1.0f;
            }
            if (!knowledge.Stealth.ContainsKey(ArtifactTemplateManager.DetectionTypes.SPECTRAL))
                return -1.0f;

            return knowledge.Stealth[ArtifactTemplateManager.DetectionTypes.SPECTRAL] / threatStealthDetectionModifier;

        }, false);

        /// <summary>
        /// Returns the threat attack melee penetration label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatAttackMeleeLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Penetration == null)
                {
                    return formatLabel("Melee");
                }
                if (!knowledge.Penetration.ContainsKey(ArtifactTemplateManager.DamageMethods.MELEE))
                    return formatLabel("Melee");
                else
                    return "Melee";

			}, false );

        /// <summary>
        /// Returns the threat attack melee penetration for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatAttackMelee", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Penetration == null)
            {
                return -1.0f;
            }
            if (!knowledge.Penetration.ContainsKey(ArtifactTemplateManager.DamageMethods.MELEE))
                return -1.0f;

            // 10 is the attack/defence divisor. For example, 7 becomes 0.7.
            return knowledge.Penetration[ArtifactTemplateManager.DamageMethods.MELEE] / threatAttackDefenseModifier;

        }, false);

        /// <summary>
        /// Returns the threat attack beam penetration label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatAttackBeamLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Penetration == null)
                {
                    return formatLabel("Beam");
                }
                if (!knowledge.Penetration.ContainsKey(ArtifactTemplateManager.DamageMethods.BEAM))
                    return formatLabel("Beam");
                else
                    return "Beam";

			}, false );

        /// <summary>
        /// Returns the threat attack beam penetration for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatAttackBeam", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Penetration == null)
            {
                return -1.0f;
            }
            if (!knowledge.Penetration.ContainsKey(ArtifactTemplateManager.DamageMethods.BEAM))
                return -1.0f;

            return knowledge.Penetration[ArtifactTemplateManager.DamageMethods.BEAM] / threatAttackDefenseModifier;

        }, false);

        /// <summary>
        /// Returns the threat attack ballistic penetration label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatAttackBallisticLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Penetration == null)
                {
                    return formatLabel("Ballistic");
                }
                if (!knowledge.Penetration.ContainsKey(ArtifactTemplateManager.DamageMethods.BALLISTIC))
                    return formatLabel("Ballistic");
                else
                    return "Ballistic";

			}, false );

        /// <summary>
        /// Returns the threat attack ballistic penetration for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatAttackBallistic", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Penetration == null)
            {
                return -1.0f;
            }
            if (!knowledge.Penetration.ContainsKey(ArtifactTemplateManager.DamageMethods.BALLISTIC))
                return -1.0f;

            return knowledge.Penetration[ArtifactTemplateManager.DamageMethods.BALLISTIC] / threatAttackDefenseModifier;

        }, false);

        /// <summary>
        /// Returns the threat attack blast penetration label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatAttackBlastLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Penetration == null)
                {
                    return formatLabel("Blast");
                }
                if (!knowledge.Penetration.ContainsKey(ArtifactTemplateManager.DamageMethods.BLAST))
                    return formatLabel("Blast");
                else
                    return "Blast";

			}, false );

        /// <summary>
        /// Returns the threat attack blast penetration for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatAttackBlast", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Penetration == null)
            {
                return -1.0f;
            }
            if (!knowledge.Penetration.ContainsKey(ArtifactTemplateManager.DamageMethods.BLAST))
                return -1.0f;

            return knowledge.Penetration[ArtifactTemplateManager.DamageMethods.BLAST] / threatAttackDefenseModifier;

        }, false);

        /// <summary>
        /// Returns the threat defense melee armour label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatDefenseMeleeLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Armour == null)
                {
                    return formatLabel("Melee");
                }
                if (!knowledge.Armour.ContainsKey(ArtifactTemplateManager.DamageMethods.MELEE))
                    return formatLabel("Melee");
                else
                    return "Melee";

			}, false );

        /// <summary>
        /// Returns the threat defense melee armour value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatDefenseMelee", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Armour == null)
            {
                return -1.0f;
            }
            if (!knowledge.Armour.ContainsKey(ArtifactTemplateManager.DamageMethods.MELEE))
                return -1.0f;

            return knowledge.Armour[ArtifactTemplateManager.DamageMethods.MELEE] / threatAttackDefenseModifier;

        }, false);

        /// <summary>
        /// Returns the threat defense beam armour label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatDefenseBeamLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Armour == null)
                {
                    return formatLabel("Beam");
                }
                if (!knowledge.Armour.ContainsKey(ArtifactTemplateManager.DamageMethods.BEAM))
                    return formatLabel("Beam");
                else
                    return "Beam";

			}, false );

        /// <summary>
        /// Returns the threat defense beam armour value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatDefenseBeam", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Armour == null)
            {
                return -1.0f;
            }
            if (!knowledge.Armour.ContainsKey(ArtifactTemplateManager.DamageMethods.BEAM))
                return -1.0f;

            return knowledge.Armour[ArtifactTemplateManager.DamageMethods.BEAM] / threatAttackDefenseModifier;

        }, false);

        /// <summary>
        /// Returns the threat defense ballistic armour label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatDefenseBallisticLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Armour == null)
                {
                    return formatLabel("Ballistic");
                }
                if (!knowledge.Armour.ContainsKey(ArtifactTemplateManager.DamageMethods.BALLISTIC))
                    return formatLabel("Ballistic");
                else
                    return "Ballistic";

			}, false );

        /// <summary>
        /// Returns the threat defense ballistic armour value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatDefenseBallistic", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Armour == null)
            {
                return -1.0f;
            }
            if (!knowledge.Armour.ContainsKey(ArtifactTemplateManager.DamageMethods.BALLISTIC))
                return -1.0f;

            return knowledge.Armour[ArtifactTemplateManager.DamageMethods.BALLISTIC] / threatAttackDefenseModifier;

        }, false);

        /// <summary>
        /// Returns the threat defense blast armour label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatDefenseBlastLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Armour == null)
                {
                    return formatLabel("Blast");
                }
                if (!knowledge.Armour.ContainsKey(ArtifactTemplateManager.DamageMethods.BLAST))
                    return formatLabel("Blast");
                else
                    return "Blast";

			}, false );

        /// <summary>
        /// Returns the threat defense blast armour value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatDefenseBlast", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Armour == null)
            {
                return -1.0f;
            }
            if (!knowledge.Armour.ContainsKey(ArtifactTemplateManager.DamageMethods.BLAST))
                return -1.0f;

            return knowledge.Armour[ArtifactTemplateManager.DamageMethods.BLAST] / threatAttackDefenseModifier;

        }, false);

        /// <summary>
        /// Returns the threat defense cold resistance label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatDefenseColdLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Resistances == null)
                {
                    return formatLabel("Cold");
                }
                if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.COLD))
                    return formatLabel("Cold");
                else
                    return "Cold";

			}, false );

        /// <summary>
        /// Returns the threat defense cold resistance value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatDefenseCold", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Resistances == null)
            {
                return -1.0f;
            }
            if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.COLD))
                return -1.0f;

            return knowledge.Resistances[ArtifactTemplateManager.DamageEffects.COLD] / threatAttackDefenseModifier;

        }, false);

        /// <summary>
        /// Returns the threat defense heat resistance label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatDefenseHeatLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Resistances == null)
                {
                    return formatLabel("Heat");
                }
                if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.HEAT))
                    return formatLabel("Heat");
                else
                    return "Heat";

			}, false );

        /// <summary>
        /// Returns the threat defense heat resistance value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatDefenseHeat", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Resistances == null)
            {
                return -1.0f;
            }
            if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.HEAT))
                return -1.0f;

            return knowledge.Resistances[ArtifactTemplateManager.DamageEffects.HEAT] / threatAttackDefenseModifier;

        }, false);

        /// <summary>
        /// Returns the threat defense cyber resistance label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatDefenseCyberLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Resistances == null)
                {
                    return formatLabel("Cyber");
                }
                if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.CYBER))
                    return formatLabel("Cyber");
                else
                    return "Cyber";

			}, false );

        /// <summary>
        /// Returns the threat defense cyber resistance value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatDefenseCyber", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Resistances == null)
            {
                return -1.0f;
            }
            if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.CYBER))
                return -1.0f;

            return knowledge.Resistances[ArtifactTemplateManager.DamageEffects.CYBER] / threatAttackDefenseModifier;

        }, false);

        /// <summary>
        /// Returns the threat defense neural resistance label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatDefenseNeuralLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Resistances == null)
                {
                    return formatLabel("Neural");
                }
                if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.NEURAL))
                    return formatLabel("Neural");
                else
                    return "Neural";

			}, false );

        /// <summary>
        /// Returns the threat defense neural resistance value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatDefenseNeural", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Resistances == null)
            {
                return -1.0f;
            }
            if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.NEURAL))
                return -1.0f;

            return knowledge.Resistances[ArtifactTemplateManager.DamageEffects.NEURAL] / threatAttackDefenseModifier;

        }, false);

        /// <summary>
        /// Returns the threat defense shock resistance label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatDefenseShockLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Resistances == null)
                {
                    return formatLabel("Shock");
                }
                if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.SHOCK))
                    return formatLabel("Shock");
                else
                    return "Shock";

			}, false );

        /// <summary>
        /// Returns the threat defense shock resistance value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatDefenseShock", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Resistances == null)
            {
                return -1.0f;
            }
            if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.SHOCK))
                return -1.0f;

            return knowledge.Resistances[ArtifactTemplateManager.DamageEffects.SHOCK] / threatAttackDefenseModifier;

        }, false);

        /// <summary>
        /// Returns the threat defense chemical resistance label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatDefenseChemicalLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Resistances == null)
                {
                    return formatLabel("Chemical");
                }
                if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.CHEMICAL))
                    return formatLabel("Chemical");
                else
                    return "Chemical";

			}, false );

        /// <summary>
        /// Returns the threat defense chemical resistance value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatDefenseChemical", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Resistances == null)
            {
                return -1.0f;
            }
            if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.CHEMICAL))
                return -1.0f;

            return knowledge.Resistances[ArtifactTemplateManager.DamageEffects.CHEMICAL] / threatAttackDefenseModifier;

        }, false);

        /// <summary>
        /// Returns the threat defense sonic resistance label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatDefenseSonicLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Resistances == null)
                {
                    return formatLabel("Sonic");
                }
                if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.SONIC))
                    return formatLabel("Sonic");
                else
                    return "Sonic";

			}, false );

        /// <summary>
        /// Returns the threat defense sonic resistance value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatDefenseSonic", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Resistances == null)
            {
                return -1.0f;
            }
            if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.SONIC))
                return -1.0f;

            return knowledge.Resistances[ArtifactTemplateManager.DamageEffects.SONIC] / threatAttackDefenseModifier;

        }, false);

        /// <summary>
        /// Returns the threat defense spectral resistance label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatDefenseSpectralLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Resistances == null)
                {
                    return formatLabel("Spectral");
                }
                if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.SPECTRAL))
                    return formatLabel("Spectral");
                else
                    return "Spectral";

			}, false );

        /// <summary>
        /// Returns the threat defense spectral resistance value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatDefenseSpectral", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Resistances == null)
            {
                return -1.0f;
            }
            if (!knowledge.Resistances.ContainsKey(ArtifactTemplateManager.DamageEffects.SPECTRAL))
                return -1.0f;

            return knowledge.Resistances[ArtifactTemplateManager.DamageEffects.SPECTRAL] / threatAttackDefenseModifier;

        }, false);

        /// <summary>
        /// Returns the threat attack cold label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatAttackColdLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Effects == null)
                {
                    return formatLabel("Cold");
                }
                if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.COLD))
                    return formatLabel("Cold");
                else
                    return "Cold";

			}, false );

        /// <summary>
        /// Returns the threat attack cold value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatAttackCold", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Effects == null)
            {
                return -1.0f;
            }
            if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.COLD))
                return -1.0f;

            return knowledge.Effects[ArtifactTemplateManager.DamageEffects.COLD] / threatAttackDefenseModifier;

        }, false);

        /// <summary>
        /// Returns the threat attack heat label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatAttackHeatLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Effects == null)
                {
                    return formatLabel("Heat");
                }
                if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.HEAT))
                    return formatLabel("Heat");
                else
                    return "Heat";

			}, false );

        /// <summary>
        /// Returns the threat attack heat value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatAttackHeat", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Effects == null)
            {
                return -1.0f;
            }
            if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.HEAT))
                return -1.0f;

            return knowledge.Effects[ArtifactTemplateManager.DamageEffects.HEAT] / threatAttackDefenseModifier;

        }, false);

        /// <summary>
        /// Returns the threat attack cyber label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatAttackCyberLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Effects == null)
                {
                    return formatLabel("Cyber");
                }
                if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.CYBER))
                    return formatLabel("Cyber");
                else
                    return "Cyber";

			}, false );

        /// <summary>
        /// Returns the threat attack cyber value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatAttackCyber", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Effects == null)
            {
                return -1.0f;
            }
            if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.CYBER))
                return -1.0f;

            return knowledge.Effects[ArtifactTemplateManager.DamageEffects.CYBER] / threatAttackDefenseModifier;

        }, false);

        /// <summary>
        /// Returns the threat attack neural label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatAttackNeuralLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Effects == null)
                {
                    return formatLabel("Neural");
                }
                if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.NEURAL))
                    return formatLabel("Neural");
                else
                    return "Neural";

			}, false );

        /// <summary>
        /// Returns the threat attack neural value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatAttackNeural", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Effects == null)
            {
                return -1.0f;
            }
            if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.NEURAL))
                return -1.0f;

            return knowledge.Effects[ArtifactTemplateManager.DamageEffects.NEURAL] / threatAttackDefenseModifier;

        }, false);

        /// <summary>
        /// Returns the threat attack shock label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatAttackShockLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Effects == null)
                {
                    return formatLabel("Shock");
                }
                if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.SHOCK))
                    return formatLabel("Shock");
                else
                    return "Shock";

			}, false );

        /// <summary>
        /// Returns the threat attack shock value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatAttackShock", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Effects == null)
            {
                return -1.0f;
            }
            if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.SHOCK))
                return -1.0f;

            return knowledge.Effects[ArtifactTemplateManager.DamageEffects.SHOCK] / threatAttackDefenseModifier;

        }, false);

        /// <summary>
        /// Returns the threat attack chemical label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatAttackChemicalLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Effects == null)
                {
                    return formatLabel("Chemical");
                }
                if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.CHEMICAL))
                    return formatLabel("Chemical");
                else
                    return "Chemical";

			}, false );

        /// <summary>
        /// Returns the threat attack chemical value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatAttackChemical", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Effects == null)
            {
                return -1.0f;
            }
            if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.CHEMICAL))
                return -1.0f;

            return knowledge.Effects[ArtifactTemplateManager.DamageEffects.CHEMICAL] / threatAttackDefenseModifier;
        }, false);

        /// <summary>
        /// Returns the threat attack sonic label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatAttackSonicLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Effects == null)
                {
                    return formatLabel("Sonic");
                }
                if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.SONIC))
                    return formatLabel("Sonic");
                else
                    return "Sonic";

			}, false );

        /// <summary>
        /// Returns the threat attack sonic value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatAttackSonic", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Effects == null)
            {
                return -1.0f;
            }
            if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.SONIC))
                return -1.0f;

            return knowledge.Effects[ArtifactTemplateManager.DamageEffects.SONIC] / threatAttackDefenseModifier;
        }, false);

        /// <summary>
        /// Returns the threat attack spectral label for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatAttackSpectralLabel", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || knowledge.Effects == null)
                {
                    return formatLabel("Spectral");
                }
                if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.SPECTRAL))
                    return formatLabel("Spectral");
                else
                    return "Spectral";

			}, false );

        /// <summary>
        /// Returns the threat attack spectral value for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
        CreateDataDelegate<float>("threatAttackSpectral", () =>
        {
            EnemySpeciesMirror knowledge = GetEnemyKnowledge();
            if (knowledge == null || knowledge.Effects == null)
            {
                return -1.0f;
            }
            if (!knowledge.Effects.ContainsKey(ArtifactTemplateManager.DamageEffects.SPECTRAL))
                return -1.0f;

            return knowledge.Effects[ArtifactTemplateManager.DamageEffects.SPECTRAL] / threatAttackDefenseModifier;

        }, false);

        /// <summary>
        /// Returns the threat features description for the threat at position X
        /// in the threats knowledge collection.
        /// </summary>
		CreateDataDelegate<string>( "threatFeatures", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                // The fallback applies only when all four body fields are empty. Any single field
                // present is shown.
                if (knowledge == null || ( string.IsNullOrEmpty(knowledge.BodySize) &&
                    string.IsNullOrEmpty(knowledge.BodyComposition) &&
                    string.IsNullOrEmpty(knowledge.BodyParts) &&
                    string.IsNullOrEmpty(knowledge.Motility) ))
                    return "No information available.";
                // The four parts are joined with no separators, so each field must carry its own
                // spacing and punctuation.
                return string.Format("{0}{1}{2}{3}",
                    knowledge.BodySize, knowledge.BodyComposition,
                    knowledge.BodyParts, knowledge.Motility);
			}, false );

		/// <summary>
		/// Returns the threat equipment description for the threat at position X
		/// in the threats knowledge collection.
		/// </summary>
		CreateDataDelegate<string>( "threatEquipment", () =>
			{
                EnemySpeciesMirror knowledge = GetEnemyKnowledge();
                if (knowledge == null || string.IsNullOrEmpty(knowledge.Equipment))
                    return "No information available.";
                return knowledge.Equipment;
			}, false );         
     
		/// <summary>
		/// Returns the alien name for the active alien species.
		/// </summary>
		CreateDataDelegate<string>( "alienName", () =>
			{
				return GetAlienKnowledge().SpeciesName;
			}, false );

		/// <summary>
		/// Returns the alien culture for the active alien species.
		/// </summary>
		CreateDataDelegate<string>( "alienCulture", () =>
			{
				return GetAlienKnowledge().CultureDescription;
			}, false );

		/// <summary>
		/// Returns the threat list for the active campaign. The list contains the species name
		/// of each known threat.
		/// </summary>
		CreateDataDelegate<string[]>( "threatsList", () =>
			{
				List<EnemySpeciesMirror> knowledge = km().GetThreatKnowledge();
                // With no threats known, the list shows one placeholder entry rather than being
                // empty.
                if (knowledge.Count == 0)
                    return new string[] { "Data unavailable" };

                // A threat whose species name is null is listed as "Unknown entity". The list
                // keeps its entries in knowledge order, so positions match ActiveThreatIndex.
                return knowledge.Select(x => x.SpeciesName == null ? "Unknown entity" : x.SpeciesName).ToArray();
			}, false );

		/// <summary>
		/// Returns the location list for the active campaign. The list contains the name, class
		/// and type of each named location.
		/// </summary>
		CreateDataDelegate<string[]>( "locationsList", () =>
			{
                List<LocationMirror> knowledge = km().GetLocationKnowledge();
                using (PooledList<string> result = PooledList<string>.GetFreeCollection(32))
                {
                    foreach (LocationMirror location in knowledge)
                    {
                        // Locations without a ship name are left out of the list entirely.
                        if (location.ShipName == null) continue;
                        result.Add( string.Format( "{0} - {1} {2}", location.ShipName, location.ShipClassName, location.ShipTypeName ) );
                    }
                    // The array is copied out before the using block returns the pooled list.
                    return result.ToArray();
                }
			}, false );

		/// <summary>
		/// Returns a list containing name and class of each ship with discovered crew.
		/// </summary>
		CreateDataDelegate<string[]>( "alienShipsForManifests", () =>
			{
                var ships = km().GetAliensCrewKnowledge();
                using (PooledList<string> result = PooledList<string>.GetFreeCollection(32))
				{
                    foreach (var ship in ships.Keys)
                    {
                        // Ships without a known name are skipped. Complement counts every crew
                        // entry the ship holds.
                        if (ship.Knowledge.ShipName == null) continue;
                        result.Add(string.Format("The {0} - {1} - Complement: {2}", ship.Knowledge.ShipName, ship.Knowledge.ShipTypeName, ship.Crew.Count));
                    }
                    return result.ToArray();
				}
			}, false );

		/// <summary>
		/// Returns the crew log for the currently selected crew member, if the log is available.
		/// </summary>
		CreateDataDelegate<string>( "alienCrewLog", () =>
			{
				AlienAgentMirror member = LibraryWorldControl.ActiveCrewMember;
                // An empty log counts the same as no member. A present log is trimmed.
                if (member == null || string.IsNullOrEmpty(member.CrewLog))
                    return "No crew member log available.";
				return member.CrewLog.Trim();
			}, false );

		/// <summary>
		/// Returns a list containing name, rank, species and status of each known alien crew member.
		/// </summary>
		CreateDataDelegate<object[]>( "alienCrewList", () =>
			{
				// Takes the crew of the ship at ActiveCrewListIndex, counted in the order the
				// dictionary enumerates its values. The index must lie within the ship count. Crew
				// members without a name are filtered out.
				return km().GetAliensCrewKnowledge().Values.ToList()[LibraryWorldControl.ActiveCrewListIndex].Where(x => x.AgentName != null).ToArray();
			}, false );

		/// <summary>
		/// Returns the name of the currently selected crew member.
		/// </summary>
		CreateDataDelegate<string>( "alienCrewMemberName", () =>
			{
				AlienAgentMirror member = LibraryWorldControl.ActiveCrewMember;
                if (member == null)
                    return "Select a crew member";
				return member.AgentName;
			}, false );

		/// <summary>
		/// Returns the branch and mission status of the currently selected crew member.
		/// </summary>
		CreateDataDelegate<string>( "alienCrewMemberRankBranchStatus", () =>
			{
				AlienAgentMirror member = LibraryWorldControl.ActiveCrewMember;
                if (member == null)
                    return "";
                
                // Status is always written as "KIA", whatever the member's state.
                return string.Format("Branch: {0}\nStatus: {1}", member.Branch, "KIA");
			}, false );

		/// <summary>
		/// Returns the mission and wounds of the currently selected crew member.
		/// </summary>
		CreateDataDelegate<string>( "alienCrewMemberDiscoveredWounds", () =>
			{
				AlienAgentMirror member = LibraryWorldControl.ActiveCrewMember;
                if (member == null)
                    return "";

                return string.Format( "Wounds: {0}", member.HowDied);
			}, false );

		/// <summary>
		/// Return the list of purchased and available items for the currently selected market category.
		/// </summary>
		CreateDataDelegate<object[]>( "commsItemsList", () =>
			{
                // Builds the market list for the active category: available items first, then
                // purchased items.
                var ordered = LibraryWorldControl.OrderedMarketItems;
                HashSet<ArtifactGameModel> available;
                // When the category has no market entry, an empty set stands in so the list still
                // builds.
                if (!km().GetMarketItemsInCategories().TryGetValue(LibraryWorldControl.ActiveMarketCategory, out available))
                    available = new HashSet<ArtifactGameModel>();
                else
                    available.ExceptWith(ordered);
                HashSet<ArtifactGameModel> purchased;
                // A category with no known items gives an empty purchased set rather than null.
                if (!km().GetKnownItemsInCategories().TryGetValue(LibraryWorldControl.ActiveMarketCategory, out purchased))
                    purchased = new HashSet<ArtifactGameModel>();

                using (PooledList<MarketItem> result = PooledList<MarketItem>.GetFreeCollection(64))
                {
                    result.AddRange(available.Select(x => new MarketItem(x, MarketItem.MarketItemTypes.Available)));
                    result.AddRange(purchased.Select(x => new MarketItem(x, MarketItem.MarketItemTypes.Purchased)));
                    // ToArray copies the items out before the using block returns the pooled list,
                    // so the returned array does not depend on the pool.
                    return result.Cast<object>().ToArray();
                }
			}, false );

        /// <summary>
        /// Returns a string noting whether communications is offline, or online if the player is in a mission.
        /// </summary>
        CreateDataDelegate<string>( "commsOnline", () =>
            {
                return GameStateManager.IsGameStateActive<MidMissionGameState>() ? "Communications: Online": "Communications: Offline";
            }, false );

		/// <summary>
		/// Return the list of ordered items for the current receipt.
		/// </summary>
		CreateDataDelegate<object[]>( "commsOrderedItemsList", () =>
			{
                return LibraryWorldControl.OrderedMarketItems.Select(x => new MarketItem(x, MarketItem.MarketItemTypes.Ordered)).ToArray();
			}, false );

 		/// <summary>
		/// Return the cost of the items currently ordered for the next shipment.
		/// </summary>
		CreateDataDelegate<string>( "commsOrderedItemsCost", () =>
			{
                int itemCost = GetOrderedItemsCost();
                return string.Format("{0} <size=0.9>KN</size>", itemCost);
			}, false );

		/// <summary>
		/// Return the current knowledge level.
		/// </summary>
		CreateDataDelegate<string>( "commsKnowledge", () =>
			{
				// The balance shown is the knowledge available minus the cost of items already
				// ordered. For example, 500 available with 120 ordered shows 380.
				return string.Format("{0} <size=1.5>KN</size>", km().KnowledgeAvailable - this.GetOrderedItemsCost());
			}, false );

		/// <summary>
		/// Return the description fo the currently selected item.
		/// </summary>
		CreateDataDelegate<string>( "commsSelectedItemDescAndStats", () =>
			{
                // A description is built only when an item is selected. Otherwise the panel text
                // is empty.
                ArtifactGameModel item = LibraryWorldControl.ActiveMarketItem;
                if (item != null)
                {
                    CharacterDataDelegate.ItemDescriptionGenerator generator = new CharacterDataDelegate.ItemDescriptionGenerator();
                    return generator.GenerateDescriptionForItem(item);
                }
                return "";
			}, false );

        /// <summary>
        ///     Return the list of known dead deanauts.
        /// </summary>
        CreateDataDelegate<object[]>( "commsDeadCharacterList", () =>
            {
                // The dead list is copied to an array so the binding gets a fixed snapshot.
                return km().GetDeadDeanauts().ToArray();
            }, false );

        /// <summary>
        ///     Return the currently selected clone name.
        /// </summary>
        CreateDataDelegate<string>( "commsDeadCharacterName", () =>
            {
                if (LibraryWorldControl.ActiveDeadCharacter != null)
                {
                    var deadnaut = LibraryWorldControl.ActiveDeadCharacter;
                    // When both names are present and differ, the result is "Second, F.". For
                    // example, first "Jo" and second "Kade" give "Kade, J.". Otherwise whichever
                    // name is non-empty is used, and a deadnaut with both names empty gives an
                    // empty string.
                    if (deadnaut.FirstName != deadnaut.SecondName && deadnaut.FirstName.Length > 0 && deadnaut.SecondName.Length > 0)
                    {
                        return string.Format("{0}, {1}.", deadnaut.SecondName, deadnaut.FirstName.Substring(0, 1));
                    }
                    if (deadnaut.FirstName.Length > 0)
                    {
                        return deadnaut.FirstName;
                    }
                    if (deadnaut.SecondName.Length > 0)
                    {
                        return deadnaut.SecondName;
                    }
                }
                return "";
            }, false );

        /// <summary>
        ///     Return the clone button text.
        /// </summary>
        CreateDataDelegate<string>("commsCloneButtonText", () =>
        {
            // Order of checks: comms state first, then whether anything is selected, then alive or
            // dead. A selection that is no longer dead reports a successful clone.
            if (!GameStateManager.IsGameStateActive<MidMissionGameState>())
                return "Unavailable [Comms offline]";

            if (LibraryWorldControl.ActiveDeadCharacter == null)
                return string.Format("Clone: {0} <size=0.9>KN</size> [Corpse required]", KnowledgeManager.CloneCost);

            // A dead selection shows the clone cost, tagged when LibraryWorldControl reports the
            // player cannot afford it.
            if (LibraryWorldControl.ActiveDeadCharacter == null || LibraryWorldControl.ActiveDeadCharacter.IsDead)
                return !LibraryWorldControl.CanAffordCloning() ? string.Format("Clone: {0} <size=0.9>KN</size> [Insufficient KN]", KnowledgeManager.CloneCost) : string.Format("Clone: {0} <size=0.9>KN</size>", KnowledgeManager.CloneCost);
            return "Cloning procedure successful";
        }, false);

        /// <summary>
        ///     Return the clone report.
        /// </summary>
        CreateDataDelegate<string>("commsCloneReport", () =>
        {
            // The as-cast gives null when the selection is not a DeadnautAgentGameModel, and
            // GetCloneReport then returns its no-data text.
            return GetCloneReport(LibraryWorldControl.ActiveDeadCharacter as DeadnautAgentGameModel);
        }, false);

        /// <summary>
        ///     Return the genetic integrity information.
        /// </summary>
        CreateDataDelegate<float>("commsGeneticIntegrity", () =>
        {
            // Genetic integrity is the complement of Mutation. For example, a Mutation of 0.3
            // shows 0.7. With no selection the bar shows 0.
            return LibraryWorldControl.ActiveDeadCharacter == null ? 0.0f : 1.0f - (LibraryWorldControl.ActiveDeadCharacter as DeadnautAgentGameModel).Mutation;
        }, false);

        /// <summary>
        /// ECG for how alive the subject character.
        /// </summary>
        CreateDataDelegate<ECGViewControl.HealthData>( "cloneECG", () =>
            {
                // HealthData pairs are (0,0) when the ECG is hidden, (1,1) for a living selection,
                // and (0,1) when nothing is selected or the selection is dead.
                if (!LibraryWorldControl.IsDeadCharacterECGVisible)
                    return new ECGViewControl.HealthData(0.0f, 0.0f);
                if (LibraryWorldControl.ActiveDeadCharacter == null)
                    return new ECGViewControl.HealthData(0.0f, 1.0f);
                if (!LibraryWorldControl.ActiveDeadCharacter.IsDead)
                    return new ECGViewControl.HealthData(1.0f, 1.0f);
                return new ECGViewControl.HealthData(0.0f, 1.0f);
            }, false );
    }

    /// <summary>
    ///     Return the cost of the currently ordered materials.
    /// </summary>
    private int GetOrderedItemsCost()
    {
        // Sums the cost of every ordered item. An empty order gives 0.
        return LibraryWorldControl.OrderedMarketItems.Sum(x => x.Cost);
    }

    /// <summary>
    /// Builds the text for the clone panel. A null deadnaut gives a fixed fallback. A living one
    /// gives a cloning report, which is random on first sight and cached after that. A dead one
    /// gives cause of death, a mutation summary and a viability verdict. A new StringBuilder is
    /// used here instead of the shared field, so this text cannot be cut short by another binding
    /// that resets the shared builder.
    /// </summary>
    private string GetCloneReport(DeadnautAgentGameModel deadnaut)
    {
        StringBuilder sb = new StringBuilder();
        if (deadnaut != null)
        {
            if (!deadnaut.IsDead)
            {
                string report;
                // The first lookup for a living clone rolls and stores a report. Later lookups
                // replay the stored text, so the panel stays stable across refreshes.
                if (!lastCloneReport.TryGetValue(deadnaut, out report))
                {
                    sb.Append("Cloning procedure completed successfully.");
                    // The integer overload of UnityEngine.Random.Range excludes the upper bound,
                    // so rnd is 0 to 3, and each of the four branches below is reachable with
                    // equal odds.
                    int rnd = UnityEngine.Random.Range(0, 4);
                    if (rnd == 0)
                    {
                        // This is also 0 to 3, which picks one of four behaviour phrases. The
                        // final else covers 3.
                        int r2 = UnityEngine.Random.Range(0, 4);
                        string result = "";
                        if (r2 == 0)
                            result = "proceeded to eat the biomimetic gel from which it emerged";
                        else if (r2 == 1)
                            result = "tried to wrestle a nearby viewscreen to the ground";
                        else if (r2 == 2)
                            result = "attempted to, albeit clumsily, remove its eyes with a scalpel";
                        else
                            result = "screamed profanities in a nearly incomprehensible, highly disturbing manner";

                        sb.Append("\n\nUpon exiting the cloning chamber, the subject did not immediately recognise its peers and " + result + ".\n\nThis behaviour was promptly stopped - and noted - by the attending medical droid.");
                    }
                    else if (rnd == 1)
                    {
                        sb.Append("\n\nDuring hyper-mitosis, slight differences were found in several key chromosomes. This may have an impact on the intelligence and / or vitality of the clone.");
                    }
                    else if (rnd == 2)
                    {
                        sb.Append("\n\nThe clone is a near-identical copy of the original subject, however, its personality appears to have been altered by the procedure.");
                    }
                    else
                    {
                        sb.Append("\n\nIt should be noted that non-trivial genetic drift was detected in recombinant sample, which may affect the subject's physical and mental abilites.");
                    }
                    // Add is only reached after TryGetValue failed for this key, so no duplicate
                    // key can be added here.
                    lastCloneReport.Add(deadnaut, sb.ToString());
                }
                else
                {
                    sb.Append(report);
                }
                return sb.ToString();
            }
            // The cached report is dropped once the subject is dead. If it is cloned again, it
            // gets a freshly rolled report instead of the previous one. Removing a key that is not
            // present does nothing.
            lastCloneReport.Remove(deadnaut);
            sb.Append("Cause of death: ");
            if (string.IsNullOrEmpty(deadnaut.MostRecentDeath))
            {
                sb.Append("Unknown.");
            }
            else
            {
                // Splits on spaces and discards empty entries, so runs of spaces do not make blank
                // words. The list comes from a pool and is handed back by Dispose below.
                var deaths = PooledList<string>.GetFreeCollection(deadnaut.MostRecentDeath.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries));
                // With more than one word, the first word is dropped and the rest are joined with
                // single spaces. For example, "Deadnaut killed by acid" becomes "killed by acid".
                // A single word is written as it stands.
                if (deaths.Count > 1)
                {
                    deaths.RemoveAt(0);
                    sb.Append(StringUtilities.JoinAsString(deaths, " ", false));
                }
                else
                {
                    sb.Append(deadnaut.MostRecentDeath);
                }
                // Adds a full stop only when the text does not already end in one. Trim ensures
                // trailing spaces do not hide an existing full stop.
                if (!sb.ToString().Trim().EndsWith("."))
                    sb.Append(".");
                // Returns the pooled list. This runs only on the non-empty death branch, because
                // that is the only place a list is taken.
                deaths.Dispose();
            }

            // Set only in the highest mutation band. It decides between the viable and non-viable
            // closing sentence.
            bool doomed = false;
            // Mutation bands (upper bound inclusive): 0 or below, up to 0.25, up to 0.5, up to
            // 0.75, up to 1.0. For example, 0.3 falls in the third band. A value above 1.0 matches
            // no band, so no analysis sentence is added and the viable closing sentence follows.
            if (deadnaut.Mutation <= 0.0f)
            {
                sb.Append("\n\nA detailed analysis of the subject's genetic sequence shows no abnormalities.");
            }
            else if (deadnaut.Mutation <= 0.25f)
            {
                sb.Append("\n\nAn analysis of the subject's genetic sequence reveals slight mutations in several minor chains.");
            }
            else if (deadnaut.Mutation <= 0.5f)
            {
                sb.Append("\n\nScans of the subject's genetic code shows a noticeable and potential harmful drift from its original template.");
            }
            else if (deadnaut.Mutation <= 0.75f)
            {
                sb.Append("\n\nMajor mutations have been detected in the subject's DNA and RNA, suggesting a history of multiple cloning procedures.");
            }
            else if (deadnaut.Mutation <= 1.0f)
            {
                sb.Append("\n\nLife-threatening alterations are present in the subject's genetic code. It is likely the synthetic embryo would not survive cloning.");
                doomed = true;
            }
            if (!doomed)
            {
                sb.Append("\n\nSubject's deoxyribonucleic acid is a viable candidate for rapid embryonic regeneration, however, as with any RER treatment, the potential for unwanted genetic disturbances is high.");
            }
            else
            {
                sb.Append("\n\nDue to catastrophic damage to the subject's DNA from repeated RER procedures, any further duplication would result in the clone's immediate death.");
            }
        }
        else
        {
            sb.Append("No data available.");
        }
        return sb.ToString();
    }

	/// <summary>
	/// Returns the enemy knowledge for the threat at the active threat index
	/// in the threats knowledge collection, or null if no threats are known.
	/// </summary>
	private EnemySpeciesMirror GetEnemyKnowledge() {
		List<EnemySpeciesMirror> knowledge = DomainGameEntity.CurrentDomain.KnowledgeManager.GetThreatKnowledge();
        // Returns null when no threats are known. Otherwise ActiveThreatIndex must lie within the
        // list.
        if (knowledge.Count == 0)
            return null;
		return knowledge[LibraryWorldControl.ActiveThreatIndex];
	}
	
	/// <summary>
	/// Returns the location knowledge for the ship at the active location index
	/// in the locations knowledge collection.
	/// </summary>
	private LocationMirror GetLocationKnowledge() {
		// ActiveLocationIndex must lie within the location knowledge list. There is no empty-list
		// guard here.
		return DomainGameEntity.CurrentDomain.KnowledgeManager.GetLocationKnowledge()[LibraryWorldControl.ActiveLocationIndex];
	}
	
	/// <summary>
	/// Returns the alien knowledge for the first and only alien species.
	/// </summary>
	private AlienSpeciesMirror GetAlienKnowledge() {
		// Reads element 0, so at least one alien species must be known.
		return DomainGameEntity.CurrentDomain.KnowledgeManager.GetAlienSpeciesKnowledge()[0];
	}
	
	private MissionMirror GetMissionKnowledge() {
		// ActiveMissionIndex must lie within the mission knowledge list.
		return DomainGameEntity.CurrentDomain.KnowledgeManager.GetMissionKnowledge()[LibraryWorldControl.ActiveMissionIndex];
	}
	
	/// <summary>
	/// Stored values are percentages scaled to 0..1. For example, 75 becomes 0.75. A missing
	/// dictionary or factor reads as 0.
	/// </summary>
	private float GetSecurity(PlacesTemplateManager.SecurityFactors factor, LocationMirror knowledge) {
        if (knowledge.SecurityDistribution == null) return 0.0f;
		if(!knowledge.SecurityDistribution.ContainsKey(factor))
			return 0.0f;
		return knowledge.SecurityDistribution[factor] / 100.0f;
	}
	
	/// <summary>
	/// Same scaling as security. For example, 40 becomes 0.4, and a missing dictionary or factor
	/// reads as 0.
	/// </summary>
	private float GetPower(PlacesTemplateManager.PowerFactors factor, LocationMirror knowledge) {
        if (knowledge.PowerDistribution == null) return 0.0f;
		if(!knowledge.PowerDistribution.ContainsKey(factor))
			return 0.0f;
		return knowledge.PowerDistribution[factor] / 100.0f;
	}
	
	private string GetShipKnowledge(LocationMirror knowledge) {
		// This uses the shared builder, so the result is only valid until the next binding that
		// resets it.
		stringBuilder.Length = 0;
		stringBuilder.AppendFormat("Type: {0}\n", knowledge.ShipTypeName);
		stringBuilder.AppendFormat("Class: {0}\n", knowledge.ShipClassName);
		return stringBuilder.ToString();
	}
	
	private string GetShipRooms(LocationMirror knowledge) {
		stringBuilder.Length = 0;
		stringBuilder.AppendFormat("Discovered Rooms: {0}\n\n", knowledge.DiscoveredPartitions);
				
		stringBuilder.Append("Room Counts:\n");
        // Rooms appear in the order the dictionary enumerates them, one indented line each.
        foreach (KeyValuePair<string, int> kvp in knowledge.RoomCounts)
			stringBuilder.AppendFormat("   {0}: {1}\n", kvp.Key, kvp.Value);
		
		// Accessible area is written with an "m2" suffix after a blank line.
		stringBuilder.AppendFormat("\nAccessible Area: {0}m2\n", knowledge.AccessibleArea);
		
		return stringBuilder.ToString();
	}

    /// <summary>
    ///     A class used to represent an item in a store description.
    ///     Contains both an item and a formatted string to represent to the user.
    /// </summary>
    public class MarketItem
    {
        public enum MarketItemTypes {
            Ordered,
            Available,
            Purchased
        }
        public readonly ArtifactGameModel Item;
        /// <summary>
        /// The initializer value is always overwritten by the constructor.
        /// </summary>
        public readonly MarketItemTypes MarketItemType = MarketItemTypes.Available;

        public MarketItem(ArtifactGameModel item, MarketItemTypes type)
        {
            Item = item;
            MarketItemType = type;
        }

        public override string ToString()
        {
            // Purchased items are shown with "[-]" instead of a cost. Ordered and available items
            // show their cost in kn.
            if(MarketItemType == MarketItemTypes.Purchased)
            {
                return string.Format("{0} [-]", Item);
            } else
            {
                return string.Format("{0} [{1}kn]", Item, Item.Cost);
            }
        }
    }
}
