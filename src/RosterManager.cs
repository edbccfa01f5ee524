using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The roster of player-made deadnauts, kept in memory and mirrored to the user database through
/// RootTemplateManager (SaveRosteredDN, DeleteRosteredDN, SetCrewToActive). Each rostered model has
/// its roster id and an active flag; active members are the ones launched on the next campaign.
/// The database has no update statement, so a changed character is stored again under a new
/// roster id and its old row is deleted.
/// </summary>
public class RosterManager
{
    /// <summary>
    /// A launched crew fills one card slot per member.
    /// </summary>
    public const int CrewSize = 5;

    private readonly List<DeadnautAgentGameModel> roster = new List<DeadnautAgentGameModel>();
    private readonly Dictionary<int, DeadnautAgentGameModel> rosterIdLookup = new Dictionary<int, DeadnautAgentGameModel>();
    private readonly Dictionary<DeadnautAgentGameModel, int> rosterIds = new Dictionary<DeadnautAgentGameModel, int>();
    private readonly HashSet<DeadnautAgentGameModel> activeMembers = new HashSet<DeadnautAgentGameModel>();

    /// <summary>
    /// The list itself, in the order the members were rostered.
    /// </summary>
    public List<DeadnautAgentGameModel> GetRoster()
    {
        return roster;
    }

    /// <summary>
    /// Roster id to model, for every member that has been stored.
    /// </summary>
    public Dictionary<int, DeadnautAgentGameModel> GetRosterIDLookup()
    {
        return rosterIdLookup;
    }

    /// <summary>
    /// Registers a member read from the user database; nothing is written back.
    /// </summary>
    public void LoadFromDB(DeadnautAgentGameModel dn, int rosterId, bool active)
    {
        if (!roster.Contains(dn))
        {
            roster.Add(dn);
        }

        SetRosterId(dn, rosterId);
        SetActiveFlag(dn, active);
    }

    /// <summary>
    /// True when no other member carries the same first and second name (compared without case).
    /// </summary>
    public bool IsUniqueName(DeadnautAgentGameModel dn)
    {
        return !roster.Any(other => other != dn
                                    && string.Equals(other.FirstName ?? "", dn.FirstName ?? "", StringComparison.OrdinalIgnoreCase)
                                    && string.Equals(other.SecondName ?? "", dn.SecondName ?? "", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Adds the model to the roster and stores it. A model already on the roster is updated
    /// instead, and takes the given active state.
    /// </summary>
    public void AssignToRoster(DeadnautAgentGameModel dn, bool active)
    {
        if (roster.Contains(dn))
        {
            SetActive(dn, active);
            UpdateRosteredDN(dn);
            return;
        }

        roster.Add(dn);
        SetActiveFlag(dn, active);
        Store(dn);
    }

    /// <summary>
    /// Writes the model again. A model that is not on the roster is ignored.
    /// </summary>
    public void UpdateRosteredDN(DeadnautAgentGameModel dn)
    {
        if (!roster.Contains(dn))
        {
            return;
        }

        int oldId;
        bool hadRow = rosterIds.TryGetValue(dn, out oldId);

        // The new row goes in before the old one is removed, so a failed insert leaves the stored
        // character in place.
        Store(dn);

        if (hadRow)
        {
            Singleton<RootTemplateManager>.Instance.DeleteRosteredDN(oldId);
        }
    }

    /// <summary>
    /// Removes the model from the roster and deletes its stored row (and, through the database's
    /// cascade, its backstory rows).
    /// </summary>
    public void DeleteFromRoster(DeadnautAgentGameModel dn)
    {
        int id;
        if (rosterIds.TryGetValue(dn, out id))
        {
            Singleton<RootTemplateManager>.Instance.DeleteRosteredDN(id);
            rosterIdLookup.Remove(id);
            rosterIds.Remove(dn);
        }

        roster.Remove(dn);
        activeMembers.Remove(dn);
    }

    public bool IsActive(DeadnautAgentGameModel dn)
    {
        return activeMembers.Contains(dn);
    }

    /// <summary>
    /// Sets the active flag, and stores it when the member has a roster row.
    /// </summary>
    public void SetActive(DeadnautAgentGameModel dn, bool active)
    {
        if (IsActive(dn) == active)
        {
            return;
        }

        SetActiveFlag(dn, active);

        int id;
        if (rosterIds.TryGetValue(dn, out id))
        {
            Singleton<RootTemplateManager>.Instance.SetCrewToActive(id, active);
        }
    }

    /// <summary>
    /// Builds the crew for a new campaign, one member per card slot: the active members in roster
    /// order first, then freshly recruited deadnauts from the deadnaut template, each with a
    /// generated backstory, until the crew is full. Members get their body parts and any unset
    /// situation preference here. With autoEquip, every member with nothing equipped is equipped
    /// from what the current domain's knowledge manager knows.
    /// </summary>
    public IEnumerable<DeadnautAgentGameModel> GenerateDeadnautCrew(bool autoEquip)
    {
        List<DeadnautAgentGameModel> crew = roster.Where(IsActive).Take(CrewSize).ToList();

        foreach (DeadnautAgentGameModel member in crew)
        {
            if (member.bodyParts.Count == 0)
            {
                member.GenerateBodyParts();
            }

            member.GenerateSituationalPreferences();
            member.ResetAgent();
        }

        // Names already on the roster or in this crew are not handed out again.
        HashSet<AgentGameModel> namesInUse = new HashSet<AgentGameModel>(roster.Cast<AgentGameModel>());
        AgentTemplate deadnautTemplate = Singleton<RootTemplateManager>.Instance.agents.DeadnautTemplate;

        while (crew.Count < CrewSize)
        {
            DeadnautAgentGameModel recruit = new DeadnautAgentGameModel();
            recruit.FromTemplate(deadnautTemplate, namesInUse);
            recruit.GenerateBackstory();
            recruit.ResetAgent();

            namesInUse.Add(recruit);
            crew.Add(recruit);
        }

        if (autoEquip)
        {
            KnowledgeManager knowledgeManager = DomainGameEntity.CurrentDomain.KnowledgeManager;

            foreach (DeadnautAgentGameModel member in crew)
            {
                if (!member.EquippedItems.Values.Any(item => item != null))
                {
                    member.AutoEquipBestGuess(knowledgeManager);
                }
            }
        }

        return crew;
    }

    private void Store(DeadnautAgentGameModel dn)
    {
        // The stored portrait column is read back as a string, so an unset portrait is kept as
        // empty text (which every reader treats as no portrait).
        if (dn.PortraitFileName == null)
        {
            dn.PortraitFileName = string.Empty;
        }

        int oldId;
        if (rosterIds.TryGetValue(dn, out oldId))
        {
            rosterIdLookup.Remove(oldId);
        }

        int newId = Singleton<RootTemplateManager>.Instance.SaveRosteredDN(dn, IsActive(dn));
        SetRosterId(dn, newId);
    }

    private void SetRosterId(DeadnautAgentGameModel dn, int rosterId)
    {
        rosterIds[dn] = rosterId;
        rosterIdLookup[rosterId] = dn;
    }

    private void SetActiveFlag(DeadnautAgentGameModel dn, bool active)
    {
        if (active)
        {
            activeMembers.Add(dn);
        }
        else
        {
            activeMembers.Remove(dn);
        }
    }
}
