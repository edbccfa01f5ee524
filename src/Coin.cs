/*
 * Simulates a fair coin flip: Next(0, 2) returns 0 or 1, and only 0 gives true.
 */
using System;
using UnityEngine;

public static class Coin
{
    private static System.Random suRNG = new System.Random();

    public static bool Toss()
    {
        return suRNG.Next(0, 2) == 0;
    }
}
