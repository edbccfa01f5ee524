#if DEVELOPMENT_BUILD || UNITY_EDITOR
#define DEBUG
#endif

namespace Deadnauts.Missions
{
    using System;
    using UnityEngine;


    /// <summary>
    /// Abstraction of the different cursor renderings and behaviours used when interacting with the map.
    /// </summary>
    public abstract class InteractionMode
    {
        /// <summary> Called when the mode is set and the cursor etc are initialised. </summary>
        public abstract void OnInitialisation(out GameEntityInteractionsRenderer.Cursors cursor, out GameEntityInteractionsRenderer.CursorBehaviours cursorBehaviour);

        /// <summary> Called once whenever the interation mode is set. </summary>
        public virtual void OnActivation()
        {
            // Empty
        }

        /// <summary> Called once when the interaction mode changes. </summary>
        public virtual void OnDeactivation()
        {
            // Empty
        }

        /// <summary> Called every frame while the interaction mode is active. </summary>
        public virtual void OnUpdate()
        {
            // Empty
        }

        /// <summary> Called when the mode is set to provide an optional range overlay; no overlay is shown if the providers are null. </summary>
        public virtual void EnableRangeOverlay(out Func<float> rangeProvider, out Func<Vector3> overlayOriginProvider, out Func<float> altRangeProvider, out Func<Vector3> altOverlayOriginProvider, out bool useArc)
        {
            useArc = false;
            rangeProvider = null;
            overlayOriginProvider = null;
            altRangeProvider = null;
            altOverlayOriginProvider = null;
        }
    }
}
