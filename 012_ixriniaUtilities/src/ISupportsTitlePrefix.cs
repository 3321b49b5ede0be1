/*
 * Contract for an object exposing a readable and writable title prefix string.
 */
using ixrinia.Utilities;

namespace ixrinia.Utilities
{
    public interface ISupportsTitlePrefix
    {
        string TitlePrefix { get; set; }
    }
}
