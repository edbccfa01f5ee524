/*
 * Rolls dice with one shared random generator.
 */
using System;
using UnityEngine;

public static class Dice
{
    private static System.Random suRNG = new System.Random();

    // sides: max number to roll for one die
    public static int Roll(int sides)
    {
        // Next excludes its upper bound, so sides + 1 gives 1 through sides inclusive; for
        // example, Roll(6) returns 1 to 6.
        return suRNG.Next(1, sides + 1);
    }

    public static int RollD6()
    {
        return Roll(6);
    }

    public static int RollD12()
    {
        return Roll(12);
    }

    public static int RollD100()
    {
        return Roll(100);
    }
}
