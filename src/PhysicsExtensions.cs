/*
 * Caches Unity layer indices, looked up by name once when Layers is first used, and exposes them
 * read-only; LayerMask.NameToLayer returns -1 for a name the project does not define.
 */
using UnityEngine;

public static class PhysicsExtensions
{
    public static class Layers
    {
        private static int defaultLayer = LayerMask.NameToLayer("Default");
        
        public static int DefaultLayer
        {
            get { return defaultLayer; }
        }
        
        private static int agentsLayer = LayerMask.NameToLayer("Agents");
        
        public static int AgentsLayer
        {
            get { return agentsLayer; }
        }
        
        private static int openDoorsLayer = LayerMask.NameToLayer("Open Doors");
        
        public static int OpenDoorsLayer
        {
            get { return openDoorsLayer; }
        }
    }
}
