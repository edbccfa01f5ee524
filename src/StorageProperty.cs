/// <summary>
/// Copies storage needed, storage provided and mag storage provided from a ComponentTemplate, keeps
/// the template, and accepts every template, even one whose three values are all zero.
/// </summary>
public class StorageProperty : ComponentProperty
    {
        public ComponentTemplate template { get; set; }
        public int storageNeeded { get; set; }
        public int storageProvided { get; set; }
        public int magStorageProvided { get; set; }

        public override bool FromTemplate(ComponentTemplate template)
        {
            this.template = template;
            storageNeeded = template.storageNeeded;
            storageProvided = template.storageProvided;
            magStorageProvided = template.magStorageProvided;
            return true;
        }
 
    }
