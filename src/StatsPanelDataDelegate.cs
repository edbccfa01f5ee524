/*
 * Supplies the stats panel with values for the deadnaut currently selected in the user interface.
 * These are its four attributes, its situation preferences, its situation environment, its
 * stability and its health data. Two helpers resolve the selection to an entity and then to its
 * model. Shared lambdas return neutral values when nothing suitable is selected. Every value is
 * recomputed from the selection each time it is read.
 */
using System;
using UnityEngine;

public class StatsPanelDataDelegate : DataDelegate
{
    /// <summary>
    /// Returns true only when the selected GameObject carries a DeadnautAgentGameEntity; otherwise
    /// entity is null.
    /// </summary>
    private bool GetSelectedDeadnaut(out DeadnautAgentGameEntity entity)
    {
        entity = null;

        GameObject go = UserInterfaceManager.SelectedGameObject;
        if (go != null)
        {
            entity = go.GetComponent<DeadnautAgentGameEntity>();
            if (entity != null)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Builds on GetSelectedDeadnaut and also requires that the entity has a model, so the callers
    /// can use the model without checking it.
    /// </summary>
    private bool GetSelectedDeadnautModel(out DeadnautAgentGameModel model)
    {
        model = null;

        if (GetSelectedDeadnaut(out DeadnautAgentGameEntity deadNaut))
        {
            model = deadNaut.GetGameModel<DeadnautAgentGameModel>();

            if (model != null)
                return true;
        }

        return false;
    }

    public override void InitialiseDataDelegates()
    {
        // Returns the selected deadnaut's value for the attribute, or 0 when no deadnaut is
        // selected.
        Func<AgentTemplate.Attributes, int> pStat = (AgentTemplate.Attributes x) =>
        {
            return GetSelectedDeadnautModel(out DeadnautAgentGameModel model) ? model.GetVAWG(x) : 0;
        };

        Func<AgentManager.SituationFactors, float> mStat = (AgentManager.SituationFactors x) =>
        {
            // The division by 1f turns the stored value into a float; it is 0 with no selection.
            return GetSelectedDeadnautModel(out DeadnautAgentGameModel model) ? model.SituationPreference[x] / 1f : 0;
        };

        Func<AgentManager.SituationFactors, float> mPartitionStat = (AgentManager.SituationFactors x) =>
        {
            // Same as mStat, but reads SituationEnvironment instead of SituationPreference.
            return GetSelectedDeadnautModel(out DeadnautAgentGameModel model) ? model.SituationEnvironment[x] / 1f : 0;
        };

        Func<ECGViewControl.HealthData> getHealthData = () =>
        {
            if (GetSelectedDeadnaut(out DeadnautAgentGameEntity entity))
            {
                // A cinema-dead deadnaut reports 0 of 1, so the display shows an empty bar rather
                // than its real health values.
                return entity.IsCinemaDead ? new ECGViewControl.HealthData(0, 1)
                    : new ECGViewControl.HealthData(entity.Health, entity.MaximumHealth);
            }

            // With no selection both values are 0.
            return new ECGViewControl.HealthData(0, 0);
        };

        Func<float> getStability = () =>
        {
            // Gives 1 when no location is loaded, -1 when a location is loaded but no deadnaut is
            // selected, and otherwise the entity's own stability.
            return LocationGameEntity.IsLocationLoaded ? GetSelectedDeadnaut(out DeadnautAgentGameEntity entity) ? entity.GetStability() : -1f : 1f;
        };

        CreateDataDelegate("deadnautVigor", () =>
        {
            return pStat(AgentTemplate.Attributes.VIGOR);
        }, false);

        CreateDataDelegate("deadnautAcuity", () =>
        {
            return pStat(AgentTemplate.Attributes.ACUITY);
        }, false);

        CreateDataDelegate("deadnautWits", () =>
        {
            return pStat(AgentTemplate.Attributes.WITS);
        }, false);

        CreateDataDelegate("deadnautGrit", () =>
        {
            return pStat(AgentTemplate.Attributes.GRIT);
        }, false);

        CreateDataDelegate("deadnautIsolation", () =>
        {
            return mStat(AgentManager.SituationFactors.ISOLATION);
        }, false);

        CreateDataDelegate("deadnautDestruction", () =>
        {
            return mStat(AgentManager.SituationFactors.COLLAPSE);
        }, false);

        CreateDataDelegate("deadnautConfined", () =>
        {
            return mStat(AgentManager.SituationFactors.CONFINEMENT);
        }, false);

        CreateDataDelegate("deadnautDeath", () =>
        {
            return mStat(AgentManager.SituationFactors.DEATH);
        }, false);

        CreateDataDelegate("deadnautCombat", () =>
        {
            return mStat(AgentManager.SituationFactors.COMBAT);
        }, false);

        CreateDataDelegate("deadnautPartitionIsolation", () =>
        {
            return mPartitionStat(AgentManager.SituationFactors.ISOLATION);
        }, false);

        CreateDataDelegate("deadnautPartitionDestruction", () =>
        {
            return mPartitionStat(AgentManager.SituationFactors.COLLAPSE);
        }, false);

        CreateDataDelegate("deadnautPartitionConfined", () =>
        {
            return mPartitionStat(AgentManager.SituationFactors.CONFINEMENT);
        }, false);

        CreateDataDelegate("deadnautPartitionDeath", () =>
        {
            return mPartitionStat(AgentManager.SituationFactors.DEATH);
        }, false);

        CreateDataDelegate("deadnautPartitionCombat", () =>
        {
            return mPartitionStat(AgentManager.SituationFactors.COMBAT);
        }, false);

        CreateDataDelegate("deadnautStability", () =>
        {
            return getStability();
        }, false);

        CreateDataDelegate("deadnautHealthData", () =>
        {
            return getHealthData();
        }, false);
    }
}
