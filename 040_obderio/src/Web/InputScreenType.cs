/*
 * Which screen an input targets; Unknown is the default value zero.
 */
namespace obderio.Web
{
    public enum InputScreenType
    {
        Unknown,
        ActiveScreen,
        MasterScreen,
    }
}
