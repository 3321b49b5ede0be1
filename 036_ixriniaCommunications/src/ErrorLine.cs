/*
 * Immutable record of where an error starts and how long it runs, set once by the constructor.
 */
namespace ixrinia.Communications
{
    public struct ErrorLine
    {
        public ErrorLine(int errorPosition, int errorLength)
        {
            ErrorPosition = errorPosition;
            ErrorLength = errorLength;
        }

        public int ErrorPosition { get; }

        public int ErrorLength { get; }

    }
}
