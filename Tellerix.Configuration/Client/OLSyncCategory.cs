namespace Tellerix.Configuration.Client
{
    /// <summary>
    /// The Outlook category that marks items for selective sync: its name, and the id Outlook gave
    /// it once it was created in the store.
    /// </summary>
    public class OLSyncCategory
    {
        public OLSyncCategory(string name, string id)
        {
            Name = name;
            Id = id;
        }

        public string Name { get; private set; }

        public string Id { get; private set; }

        /// <summary>
        /// True when both the name and the id are known.
        /// </summary>
        public bool IsDefined
        {
            get { return !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Id); }
        }
    }
}
