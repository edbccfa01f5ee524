/// <summary>
/// Copies the minimum active and passive range from a ComponentTemplate and always accepts it, even
/// when both ranges are zero.
/// </summary>
public class RangeProperty : ComponentProperty
    {
        public ComponentTemplate template { get; set; }
        public int activeRange { get; set; }
        public int passiveRange { get; set; }

        public override bool FromTemplate(ComponentTemplate template)
        {
            activeRange = template.activeRangeMin;
            passiveRange = template.passiveRangeMin;
            return true;
        }
    }
