/// <summary>
/// Accepts only templates flagged as trinkets and keeps the accepted template; it copies no other
/// values.
/// </summary>
public class TrinketProperty : ComponentProperty
    {
        public ComponentTemplate template { get; set; }

        public override bool FromTemplate(ComponentTemplate template)
        {
            if (!template.isTrinket) return false;
            this.template = template;
            return true;
        }
    }
