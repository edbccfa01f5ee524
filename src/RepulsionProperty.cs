/// <summary>
/// Accepts a ComponentTemplate only when its repulsion strength is at least 1, and then copies that
/// strength; zero or negative strength returns false.
/// </summary>
public class RepulsionProperty : ComponentProperty
    {
        public ComponentTemplate template { get; set; }
        public int repulsionStrength { get; set; }

        public override bool FromTemplate(ComponentTemplate template)
        {
            if (template.repulsionStrength < 1) return false;
            repulsionStrength = template.repulsionStrength;
            return true;
        }
    }
