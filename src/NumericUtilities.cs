/*
 * Numeric and random helpers: depth-first enumeration of every simple path in an adjacency-list
 * graph, population standard deviation, weighted and uniform random picks, a sign-keeping float
 * modulo, and cosine similarity over count dictionaries. GetGuaranteedChance and the ChanceTracker
 * class compute the same probability ramp, which rises from a chosen starting chance to certainty
 * at a maximum step. The tracker precomputes the constant terms and remembers the last step it was
 * asked about. FastExponent fills lazy lookup tables of integer squares, cubes and fourth powers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class NumericUtilities
{
    // http://stackoverflow.com/a/23311233
    public static List<List<T>> GetPaths<T>(Dictionary<T, List<T>> graph, T origin, T dest, List<T> route = null)
    {
        // Each call builds a new route list with origin appended, so sibling branches never see
        // each other's nodes; for A→[B,C] and B→[C], the paths from A to C are [A,B,C] and [A,C].
        if (route == null)
            route = new List<T>();

        route = route.Concat(new List<T>() { origin }).ToList();
        var paths = new List<List<T>>();

        if (origin.Equals(dest))
        {
            paths.Add(route);
            return paths;
        }

        // A node with no entry in the graph is a dead end and contributes no paths.
        if (!graph.ContainsKey(origin))
            return paths;

        foreach (var node in graph[origin])
        {
            // Skipping nodes already on the route keeps cycles from recursing forever and keeps
            // each path simple.
            if (!route.Contains(node))
            {
                var newpaths = GetPaths(graph, node, dest, route);

                foreach (var newpath in newpaths)
                    paths.Add(newpath);
            }
        }

        return paths;
    }

    // Source: http://stackoverflow.com/a/3141861
    public static double StdDev<T>(this IEnumerable<T> items, Func<T, double> itemValue)
    {
        // This is the population form, dividing by count: for {2,4}, the average is 3, the squared
        // deviations sum to 2, 2/2 = 1, and the square root is 1. Zero or one item returns 0.
        var stdDev = 0.0;
        var count = items.Count();
        if (count > 1)
        {
            var avg = items.Average(item => itemValue(item));
            stdDev = Math.Sqrt(items.Sum(item => (itemValue(item) - avg) * (itemValue(item) - avg)) / count);
        }

        return stdDev;
    }

    // Source: http://stackoverflow.com/a/13030713
    public static T RandomElementByWeight<T>(this IEnumerable<T> items, Func<T, double> weight)
    {
        if (items.Count() == 0)
            return default(T);
        if (items.Count() == 1)
            return items.First();

        // The draw is scaled to the total weight and compared against a running sum; for weights 1
        // and 3 and a draw of 0.5*4 = 2, the first sum 1 is not above 2, but 4 is, so the second
        // item is chosen.
        var totalWeight = items.Sum(item => weight(item));
        var randomWeightedIndex = UnityEngine.Random.value * totalWeight;
        var weightSum = 0.0;

        foreach (var item in items)
        {
            weightSum += weight(item);
            if (randomWeightedIndex < weightSum)
                return item;
        }

        return default(T);
    }

    public static T Random<T>(this IEnumerable<T> items)
    {
        float collectionSize = items.Count();
        if (collectionSize == 0)
            return default(T);
        if (collectionSize == 1)
            return items.First();

        // The int Range excludes its max, so the index stays below collectionSize.
        int randomIndex = UnityEngine.Random.Range(0, (int)collectionSize);

        // ElementAt walks the sequence up to the index unless the collection supports indexing.
        return items.ElementAt(randomIndex);
    }

    public static float Fmod(float a, float b)
    {
        // The result keeps the sign of a: Fmod(-7, 3) takes frac(2.333...) times 3, which is about
        // 1, and returns about -1.
        float c = Frac(Mathf.Abs(a / b)) * Mathf.Abs(b);
        return (a < 0) ? -c : c;
    }

    public static float Frac(float v)
    {
        // For negative input, the floor moves down, so Frac(-1.25) is 0.75.
        return v - Mathf.Floor(v);
    }

    public static float CosineSimilarity<T>(Dictionary<T, int> v1, Dictionary<T, int> v2)
    {
        // Magnitudes are summed over shared keys only, so a key present in just one dictionary
        // does not affect the result.
        var commonKeys = v1.Keys.Intersect(v2.Keys);

        float dotProduct = 0, mag1 = 0, mag2 = 0;

        foreach (var key in commonKeys)
        {
            var a = v1[key];
            var b = v2[key];

            dotProduct += (a * b);
            mag1 += (a * a);
            mag2 += (b * b);
        }

        return dotProduct / (Mathf.Sqrt(mag1) * Mathf.Sqrt(mag2));
    }

    public static float GetGuaranteedChance(float currentStep, float maxSteps, float exponent = 1.0f, float start = 0.0f)
    {
        // The result is a linear ramp of currentStep / maxSteps, which reaches 1 at maxSteps; a
        // step at or below 0, or an exponent at or below 0, gives 0.
        float chance = 0.0f;
        if (currentStep >= maxSteps)
            chance = 1.0f;
        else if (currentStep > 0.0f && exponent > 0.0f)
        {
            float actualCurrentStep = currentStep, actualMaxSteps = maxSteps, startAdjustment = 0;
            if (exponent > 1.0f)
            {
                // An exponent above 1 bends the ramp; with maxSteps 10 and exponent 2, step 5
                // gives 25/100 = 0.25.
                actualCurrentStep = Mathf.Pow(actualCurrentStep, exponent);
                actualMaxSteps = Mathf.Pow(actualMaxSteps, exponent);
            }
            if (start > 0.0f)
                startAdjustment = (start * actualMaxSteps - 1) / (1 - start);
            chance = (float)(actualCurrentStep + startAdjustment) / (actualMaxSteps + startAdjustment);
        }
        return chance;
    }

    // http://stackoverflow.com/a/5817420
    public static int Random(int min, int max)
    {
        // Returns a number between min and max *INCLUDING THE MAX VALUE* (for int)
        return UnityEngine.Random.Range(min, max + 1);
    }

    // To make it easier to track the chance for each step and ideally to have it completely
    // be encapsulated in an object that doesn't require any information from the outside
    public class ChanceTracker
    {
        /// <summary>
        /// The denominator and c hold the powered maximum and the start offset, computed once in
        /// the constructor by the same formulas GetGuaranteedChance uses.
        /// </summary>
        private float maxSteps;
        private float exponent;

        private float denominator;
        private float c = 0;

        private float currentStep = 0;

        public ChanceTracker(float maxSteps, float exponent = 1.0f, float start = 0.0f)
        {
            this.maxSteps = maxSteps;
            this.exponent = exponent;

            denominator = this.maxSteps;
            if (exponent > 1.0f)
                denominator = Mathf.Pow(maxSteps, exponent);

            if (start > 0.0f)
                c = (start * denominator - 1) / (1 - start);
        }

        public float GetChance()
        {
            // Each parameterless call advances one step, so the first call after construction or
            // Reset returns the start chance.
            return GetChance(currentStep + 1);
        }

        public float GetChance(float step)
        {
            // The explicit step is stored, so later parameterless calls continue from it.
            currentStep = step;
            float chance = 0.0f;
            if (currentStep >= maxSteps)
                chance = 1.0f;
            else if (currentStep > 0.0f && exponent > 0.0f)
            {
                float actualCurrentStep = currentStep;
                if (exponent > 1.0f)
                    actualCurrentStep = Mathf.Pow(currentStep, exponent);

                chance = (float)(actualCurrentStep + c) / (denominator + c);
            }
            return chance;
        }

        public void Reset()
        {
            currentStep = 0;
        }

        public bool IsFinished()
        {
            // This becomes true once a GetChance call reaches maxSteps, which is also when the
            // chance becomes 1.
            return currentStep >= maxSteps;
        }
    }

    // powers lookup to speed up calculations
    public static class FastExponent
    {
        /// <summary>
        /// The tables cover the bases 0 to arrSize - 1; index 0 keeps its default 0.
        /// </summary>
        private static bool initialised = false;
        public static float[] EXP_2;
        public static float[] EXP_3;
        public static float[] EXP_4;

        public static bool IsInitialised()
        {
            return initialised;
        }

        public static void Initialise(bool reset = false, int arrSize = 101)
        {
            // The tables are rebuilt only on the first call or when reset is requested, and the
            // new arrSize takes effect then.
            if (!initialised || (initialised && reset))
            {
                EXP_2 = new float[arrSize];
                EXP_3 = new float[arrSize];
                EXP_4 = new float[arrSize];

                for (int i = 1; i < arrSize; ++i)
                {
                    EXP_2[i] = (i * i);
                    EXP_3[i] = (i * i * i);
                    // The powers are computed in int; with the default size, the largest is 100^4
                    // = 10^8.
                    EXP_4[i] = (i * i * i * i);
                }

                initialised = true;
            }
        }

        public static float LookUp(int value, int exponent)
        {
            // LookUp initialises lazily; a value outside the table range raises an index
            // exception, and an exponent other than 2, 3 or 4 throws.
            if (!initialised)
                Initialise();

            if (exponent == 2)
                return EXP_2[value];
            else if (exponent == 3)
                return EXP_3[value];
            else if (exponent == 4)
                return EXP_4[value];
            else
                throw new System.Exception("No lookup for exponent: " + exponent);
        }
    }
}
