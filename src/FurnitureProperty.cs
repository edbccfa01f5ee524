/// <summary>
/// Records furniture dimensions and profile from the template. Only furnitureHeight decides whether
/// the property applies, so width and length are copied as given, even when zero.
/// </summary>
public class FurnitureProperty : ComponentProperty
{
    //complex datatypes
    public ComponentTemplate template { get; set; }
    public int height { get; set; }
    public int width { get; set; }
    public int length { get; set; }

    public ArtifactTemplateManager.FurnitureProfiles profile { get; set; }

    public override bool FromTemplate(ComponentTemplate template)
    {
        if (template.furnitureHeight <= 0)//terminate early if this property is not defined in the template
        {
            return false;
        }

        height = template.furnitureHeight;
        width = template.furnitureWidth;
        length = template.furnitureLength;

        profile = template.furnitureProfile;

        return true;
    }
}
