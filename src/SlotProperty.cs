/*
 * Records, per attachment type, the minimum number of slots a component provides and the minimum
 * it requires. Only types whose minimum is above zero are stored. The template counts as slotted
 * only if at least one such entry exists in either dictionary.
 */
using System.Collections.Generic;

public class SlotProperty : ComponentProperty
    {
        public ComponentTemplate template { get; set; }
        public Dictionary<AttachmentType, int> slotsProvided = new Dictionary<AttachmentType, int>(); // min slots provided
        public Dictionary<AttachmentType, int> slotsRequired = new Dictionary<AttachmentType, int>(); // min slots required

        public override bool FromTemplate(ComponentTemplate template)
        {
            var isSlotted = false;
            foreach (var kvp in template.attachmentPointsProvidedMinMax)
            {
                // A type with minimum 0 and maximum 2 is skipped and does not mark the component
                // as slotted.
                if (kvp.Value[0] > 0)
                {
                    isSlotted = true;
                    slotsProvided[kvp.Key] = kvp.Value[0];
                }
            }
            foreach (var kvp in template.attachmentPointsRequiredMinMax)
            {
                if (kvp.Value[0] > 0)
                {
                    isSlotted = true;
                    slotsRequired[kvp.Key] = kvp.Value[0];
                }
            }
            // False when every minimum is zero or both template dictionaries are empty.
            return isSlotted;
        }

    }
