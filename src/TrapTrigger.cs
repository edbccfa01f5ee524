/*
 * Holds a trap type together with the partitions it covers and a trigger time in minutes from the
 * start.
 */
using System.Collections.Generic;

public class TrapTrigger
{
	public int MinutesFromStart { get; set; }
	public List<PartitionGameModel> Partitions = new List<PartitionGameModel>();
	public TRAPS TrapType { get; set; }

	public TrapTrigger(int mins, List<PartitionGameModel> parts, TRAPS trapType)
	{
		MinutesFromStart = mins;
        if (parts != null)
			Partitions.AddRange(parts);
		TrapType = trapType;
    }

    public TrapTrigger(List<PartitionGameModel> parts, TRAPS trapType)
    {
        // This constructor sets -1 because no trigger time is given. Unlike the first constructor,
        // it has no null check, so List.AddRange throws if parts is null.
        MinutesFromStart = -1;
		Partitions.AddRange(parts);
		TrapType = trapType;
    }

    public TrapTrigger(int mins, TRAPS trapType)
    {
        MinutesFromStart = mins;
        TrapType = trapType;
    }
}
