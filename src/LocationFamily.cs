/*
 * Plain data holder for a location family: database id, name, description and a matching
 * PlacesTemplateManager.LocationFamilies value.
 */
using UnityEngine;

public class LocationFamily
{
    public int id
    {
        get;set;
    }

    public string name
    {
        get;set;
    }

    public string desc
    {
        get;set;
    }

    public PlacesTemplateManager.LocationFamilies familyType; // shortcut for SWITCH etc.

    public LocationFamily()
    {

    }
}
