/*
 * Holds one chat template: an id, a text string per involvement role, the main template string,
 * and the chat types, tones and variables it is tagged with.
 */
using System.Collections.Generic;

public class ChatTemplate
{
    public int id { get; set; }
    public string OtherPrimarySingle { get; set; }
    public string OtherSecondarySingle { get; set; }
    public string OtherPrimaryMultiple { get; set; }
    public string OtherSecondaryMultiple { get; set; }
    public string OtherPrimaryAlienSingle { get; set; }
    public string ItemsPrimary { get; set; }
    public string ItemsSecondary { get; set; }
    public string PartitionsPrimary { get; set; }
    public string PartitionsSecondary { get; set; }
    public string TemplateString { get; set; }
    /// <summary>
    /// These tag sets start empty and never hold duplicates.
    /// </summary>
    public HashSet<ChatType> ChatTypes = new HashSet<ChatType>();
    public HashSet<ChatTones> ChatTones = new HashSet<ChatTones>();
	public HashSet<ChatVariables> ChatVariables = new HashSet<ChatVariables>();
}
