/*
 * Kind of key alarm, stored as int: Normal is 0, Exclamation is 1.
 */
namespace ixrinia.Communications
{
    public enum KeyAlarmType : int
    {
        Normal = 0,
        Exclamation = 1
    };
}
