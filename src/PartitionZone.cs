/// <summary>
/// Data holder pairing a zone type with its plan symbol, id and text.
/// </summary>
public class PartitionZone
{
    public int id { get;set; }
    public string name { get;set; }
    public string desc { get;set; }
    public string symbol { get;set; }

    public PlacesTemplateManager.PartitionZones zoneType { get;set; }
}
