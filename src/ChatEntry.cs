/*
 * Records one spoken chat line: its speaker, time, type, tone and text, plus the agents, aliens,
 * artifacts and partitions it involves, split into primary and secondary sets.
 */
using System;
using System.Collections.Generic;

public class ChatEntry
{
	public ChatType ChatType { get; set; }
	public ChatTones ChatTone = ChatTones.NEUTRAL;
	public DateTime Time { get; set; }
	public AgentGameModel Speaker { get; set; }
	/// <summary>
	/// Every involvement set starts empty rather than null, and adding the same model twice keeps
	/// only one entry.
	/// </summary>
	public HashSet<AgentGameModel> OthersPrimary = new HashSet<AgentGameModel>();
	public HashSet<AgentGameModel> OthersSecondary = new HashSet<AgentGameModel>();
	public HashSet<AlienAgentGameModel> OthersPrimaryAliens = new HashSet<AlienAgentGameModel>();
	public HashSet<ArtifactGameModel> ItemsPrimary = new HashSet<ArtifactGameModel>();
	public HashSet<ArtifactGameModel> ItemsSecondary = new HashSet<ArtifactGameModel>();
	public HashSet<PartitionGameModel> PartitionsPrimary = new HashSet<PartitionGameModel>();
	public HashSet<PartitionGameModel> PartitionsSecondary = new HashSet<PartitionGameModel>();

	private String _chatter = "";
	public String Chatter
    {
		get
        {
			return _chatter;
        }
		set
		{
			_chatter = value;
        }
    }

	public ChatEntry(AgentGameModel speaker)
	{
		this.Speaker = speaker;
		// Stamps the local clock at construction; use the other constructor to supply a specific
		// time.
		this.Time = DateTime.Now;
	}

	public ChatEntry(AgentGameModel speaker, DateTime time)
	{
		this.Speaker = speaker;
		this.Time = time;
	}
}
