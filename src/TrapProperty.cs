/// <summary>
/// Accepts a template only when its trap timer is at least 1, and then copies that timer; the
/// template itself is not stored.
/// </summary>
public class TrapProperty : ComponentProperty
    {
        public ComponentTemplate template { get; set; }
        public int trapTimer { get; set; }

        public override bool FromTemplate(ComponentTemplate template)
        {
            if (template.trapTimer < 1) return false;
            trapTimer = template.trapTimer;
            return true;
        }
    }
