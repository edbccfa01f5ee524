/// <summary>
/// Copies four hack bonuses from the template and is skipped only when they sum to zero. Because
/// the check is on the sum, +2 and -2 also count as absent, while any non-zero total keeps all four
/// values, negatives included.
/// </summary>
public class HackEffectProperty : ComponentProperty
{
    //complex datatypes
    public ComponentTemplate template { get; set; }

    public int TravelBonus { get; set; }
	public int FirewallBonus { get; set; }
	public int ScrambleBonus { get; set; }
	public int TrojanBonus { get; set; }


	//methods
	public override bool FromTemplate(ComponentTemplate template)
    {
        if (template.travelBonus + template.scrambleBonus + template.firewallBonus + template.trojanBonus == 0)//terminate early if this property is not defined in the template
        {
            return false;
        }

        this.template = template;
        TravelBonus = template.travelBonus;
        FirewallBonus = template.firewallBonus;
        ScrambleBonus = template.scrambleBonus;
        TrojanBonus = template.trojanBonus;

        return true;
    }
}
