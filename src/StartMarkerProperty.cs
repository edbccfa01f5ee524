/// <summary>
/// Accepts only templates flagged as start markers and keeps the accepted template; AttachAgent
/// later stores a reference agent on it.
/// </summary>
public class StartMarkerProperty : ComponentProperty
    {
        public ComponentTemplate template { get; set; }
        public AgentGameModel referenceAgent { get; set; }

        public override bool FromTemplate(ComponentTemplate template)
        {
            if (!template.isStartMarker) return false;
            this.template = template;
            return true;
        }

        public void AttachAgent(AgentGameModel agent)
        {
            referenceAgent = agent;
        }

    }
