/*
 * Produces a location's random factor tables. The atmosphere, power and security generators each
 * start a dictionary holding every value of their enum at zero and hand it to
 * RandomlyDistributeValues with fixed bounds. Signal factors are instead rolled one by one.
 */
using System.Collections.Generic;
using UnityEngine;

public static partial class LocationBuilder
{
    public static class EnvironmentGenerator
    {
        public static Dictionary<PlacesTemplateManager.AtmosphereFactors, int> GenerateAtmosphereFactors(LocationGameModel locModel)
        {
            var factors = new Dictionary<PlacesTemplateManager.AtmosphereFactors, int>();
            // Every enum member gets a key before distribution, so the result always has one entry
            // per factor.
            foreach (PlacesTemplateManager.AtmosphereFactors f in System.Enum.GetValues(typeof(PlacesTemplateManager.AtmosphereFactors)))
            {
                factors.Add(f, 0);
            }

            // Power factors use the same 20, 80, 100 arguments; security uses 10, 90, 100.
            factors.RandomlyDistributeValues(20, 80, 100);

            return factors;
        }

        public static Dictionary<PlacesTemplateManager.PowerFactors, int> GeneratePowerFactors(LocationGameModel locModel)
        {
            var factors = new Dictionary<PlacesTemplateManager.PowerFactors, int>();
            foreach (PlacesTemplateManager.PowerFactors f in System.Enum.GetValues(typeof(PlacesTemplateManager.PowerFactors)))
            {
                factors.Add(f, 0);
            }

            factors.RandomlyDistributeValues(20, 80, 100);

            return factors;
        }

        public static Dictionary<PlacesTemplateManager.SecurityFactors, int> GenerateSecurityFactors(LocationGameModel locModel)
        {
            var factors = new Dictionary<PlacesTemplateManager.SecurityFactors, int>();
            foreach (PlacesTemplateManager.SecurityFactors f in System.Enum.GetValues(typeof(PlacesTemplateManager.SecurityFactors)))
            {
                factors.Add(f, 0);
            }

            // Security is the only table with the wider 10 and 90 bounds.
            factors.RandomlyDistributeValues(10, 90, 100);

            return factors;
        }

        public static Dictionary<PlacesTemplateManager.SignalFactors, int> GenerateSignalFactors(LocationGameModel locModel)
        {
            var factors = new Dictionary<PlacesTemplateManager.SignalFactors, int>();
            foreach (PlacesTemplateManager.SignalFactors f in System.Enum.GetValues(typeof(PlacesTemplateManager.SignalFactors)))
            {
                // Random.Range with ints excludes the upper bound, so each signal factor lands
                // between 80 and 99 inclusive.
                factors.Add(f, UnityEngine.Random.Range(80, 100));
            }

            return factors;
        }
    }
}
