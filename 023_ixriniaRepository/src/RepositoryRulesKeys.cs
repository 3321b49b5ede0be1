/*
 * Fixed string keys naming rule categories. Match on the value rather than the constant's name,
 * because they can differ: KEY_COMBOS holds "Commands".
 */
namespace ixrinia.Repository
{
    public static class RepositoryRulesKeys
    {
        public const string KEY_CATEGORIES= "Categories";
        public const string KEY_CHECKFIELDS= "CheckFields";
        public const string KEY_COMBOS = "Commands";
        public const string KEY_GENERAL = "General";
        public const string KEY_POLICIES = "Policies";
        public const string KEY_DEFSCRID = "DefaultScreenID";
        public const string KEY_PROMPTBUTTONS = "PromptButtons";
	    public const string KEY_SUBFILES = "Subfiles";
        public const string KEY_CHANGEMANAGEMENT = "ChangeManagement";
    }
}
