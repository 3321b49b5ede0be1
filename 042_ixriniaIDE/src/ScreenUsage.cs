namespace ixrinia.IDE
{
    /// <summary>
    /// How often a screen was shown in one usage group (one imported recording) and how many
    /// seconds the user spent on it.
    /// </summary>
    public class ScreenUsage
    {
        public UsageGroup Group { get; private set; }
        public int Visits { get; set; }
        public int Seconds { get; set; }

        public ScreenUsage(UsageGroup group, int visits, int seconds)
        {
            Group = group;
            Visits = visits;
            Seconds = seconds;
        }
    }
}
