namespace ixrinia.Objects
{
    /// <summary>
    /// Category names of properties, for PropertyCategoryAttribute. The names are the category
    /// texts the property grid shows.
    /// </summary>
    public class PropertyCategories
    {
        public const string Appearance = "Appearance";
        public const string Behaviour = "Behaviour";
        public const string Data = "Data";
        public const string Display = "Display";
        public const string Events = "Events";
        public const string Font = "Font";
        public const string Misc = "Misc";
        public const string Position = "Position";
        public const string Recognition = "Recognition";
        public const string Regional = "Regional";
        public const string Timer = "Timer";

        protected PropertyCategories()
        {
        }
    }

    /// <summary>
    /// The same category names under the short name some fields use.
    /// </summary>
    public sealed class Categories : PropertyCategories
    {
        private Categories()
        {
        }
    }

    /// <summary>
    /// The same category names under the name other fields use.
    /// </summary>
    public sealed class PropertyCategory : PropertyCategories
    {
        private PropertyCategory()
        {
        }
    }
}
