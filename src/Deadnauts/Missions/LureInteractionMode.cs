#if DEVELOPMENT_BUILD || UNITY_EDITOR
#define DEBUG
#endif

namespace Deadnauts.Missions
{
    using System;
    using UnityEngine;

    /// <summary>
    /// Interaction mode in which a deadnaut places a lure at the cursor position, within the range of the equipped lure.
    /// </summary>
    public class LureInteractionMode : InteractionMode
    {
        // Cosmetic renderer scaling (in relation to the actual range)
        private const float rangeModifier = 0.4f;
        private DeadnautAgentGameEntity deadnaut;
        private Transform deadnautTransform;


        /// <summary> Conducts the lure interaction whenever the interaction mode triggers it. </summary>
        public void Lure()
        {
            if (deadnaut.IsNullOrDestroyed() == false && deadnaut.IsDead == false)
            {
                Vector3 position = LocationGameEntity.CurrentLocation.SnapWorldPosition(GameEntityInteractionsRenderer.InteractionCursorPosition);
                position.y = LocationGameEntity.CurrentLocation.EntityAnchor.transform.position.y;

                int slotIndex = 0;
                deadnaut.GetEquippedLure(out slotIndex);

                LureAgentGameEntity lureGameEntity = EntityManager.GetNewGameEntityForWorld<LureAgentGameEntity>(LocationGameEntity.CurrentLocation.EntityAnchor.transform, position);
                lureGameEntity.SetSourceDeadnaut(deadnaut);

                lureGameEntity.AssignModel(new AgentGameModel());

                SoundEmitter soundEmitter = deadnaut.GetComponent<SoundEmitter>();
                if (soundEmitter != null && soundEmitter.CanPlaySound("Lure") == true)
                {
                    soundEmitter.PlaySound("Lure", 0f, 0.8f);
                }
            }

            GameEntityInteractionsRenderer.ClearInteractionMode();
        }


        /// <summary>
        /// Returns true if the deadnaut has a lure equipped and enough power to use it. Optionally also checks that the
        /// cursor is over a valid position in an explored partition.
        /// </summary>
        public static bool CanDeadnautLure(DeadnautAgentGameEntity deadnaut, bool doPartitionCheck = false)
        {
            if (deadnaut.IsNullOrDestroyed() == true)
            {
                return false;
            }

            if (doPartitionCheck == true)
            {
                Vector3 cursorPosition = GameEntityInteractionsRenderer.InteractionCursorPosition;

                // If this mouse position isn't valid, return false.
                PartitionGameEntity partition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(cursorPosition);

                bool isValid = false;
                LocationGameEntity.CurrentLocation.WorldToModelPosition(cursorPosition, out isValid, false);
                if (isValid == false || partition == null || partition.ExplorationState != PartitionGameEntity.ExplorationStates.Explored)
                {
                    SoundEmitter soundEmitter = deadnaut.GetComponent<SoundEmitter>();
                    if (soundEmitter.CanPlaySound("NoPower") == true)
                    {
                        soundEmitter.PlaySound("NoPower", 0f, 0.5f, CameraManager.Camera.transform, false);
                    }

                    return false;
                }
            }

            // If no lure is equipped, return false
            int slot = 0;
            ArtifactGameModel lure = deadnaut.GetEquippedLure(out slot);

            if (lure == null)
            {
                return false;
            }

            // If we can't spend enough power for the lure, return false and play a sound effect.
            if (deadnaut.UsePowerForItem(lure, true) == false)
            {
                SoundEmitter soundEmitter = deadnaut.GetComponent<SoundEmitter>();
                if (soundEmitter.CanPlaySound("NoPower") == true)
                {
                    soundEmitter.PlaySound("NoPower", 0f, 0.5f, CameraManager.Camera.transform, false);
                }

                return false;
            }

            return true;
        }


        /// <summary> Constructor. </summary>
        public LureInteractionMode(DeadnautAgentGameEntity luringDeadnaut)
        {
            this.deadnaut = luringDeadnaut;
            this.deadnautTransform = this.deadnaut.transform;
        }


        public override void OnInitialisation(out GameEntityInteractionsRenderer.Cursors cursor, out GameEntityInteractionsRenderer.CursorBehaviours cursorBehaviour)
        {
            cursor = GameEntityInteractionsRenderer.Cursors.Lure;
            cursorBehaviour = GameEntityInteractionsRenderer.CursorBehaviours.Free;
        }

        // Set up these lambdas to conduct the field renderer code that visualises the lure overlay.
        public override void EnableRangeOverlay(out Func<float> rangeProvider, out Func<Vector3> overlayOriginProvider, out Func<float> altRangeProvider, out Func<Vector3> altOverlayOriginProvider, out bool useArc)
        {
            useArc = false;
            altRangeProvider = null;
            altOverlayOriginProvider = null;

            int slot = 0;
            ArtifactGameModel lure = deadnaut.GetEquippedLure(out slot);
            rangeProvider = () => { return 0.3f + (lure.GetRange(true) * 0.5f * rangeModifier); };

            overlayOriginProvider = () =>
            {
                // The deadnaut can be dead midway through this inteaction mode, so all bases.
                if (deadnaut.IsNullOrDestroyed() == true || deadnaut.IsDead == true)
                {
                    GameEntityInteractionsRenderer.ClearInteractionMode();
                    return Vector3.zero;
                }
                
                return new Vector3(this.deadnaut.transform.position.x, 0, this.deadnaut.transform.position.z);
            };
        }
    }
}
