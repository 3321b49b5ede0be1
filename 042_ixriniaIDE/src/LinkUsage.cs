namespace ixrinia.IDE
{
    /// <summary>
    /// How often the user went along a link in one usage group (one imported recording).
    /// </summary>
    public class LinkUsage
    {
        public UsageGroup Group { get; private set; }
        public int UsageCount { get; set; }

        public LinkUsage(UsageGroup group, int usageCount)
        {
            Group = group;
            UsageCount = usageCount;
        }
    }
}
