/*
 * Holds activity lane and list position constants, plus an enum of activity stances.
 */
using UnityEngine;

public static class AI
{
	public static class ActivityLanes
	{
		public const int Active = 0;
		public const int Passive = 1;
		public const int Orders = 2;
	}
	public static class ActivityListPositions
	{
		public const int First = 0;
		public const int Second = 1;
		/// <summary>
		/// Minus one stays apart from the zero-based First and Second slots.
		/// </summary>
		public const int Automatic = -1;
	}

    public enum ActivityStances
    {
        Normal,
        Cautious,
        Fast
    }
}
