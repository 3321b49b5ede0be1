/*
 * SizeDefault shares value 1 with Size27x132, so the two compare equal and cannot be told apart at
 * run time.
 */
namespace ixrinia.Communications
{
    public enum ScreenSizes : int
    {
        Size24x80 = 0,
        Size27x132 = 1,
        SizeDefault = 1
    }
}
