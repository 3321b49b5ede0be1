namespace ixrinia.Repository
{
    public partial class ScreenRecord
    {
        /// <summary>
        /// The form's name, which is its ScreenID's name (lists sort and search forms by it).
        /// </summary>
        public string Name => ScreenID?.Name;
    }
}
