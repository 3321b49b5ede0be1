using System.Linq;

namespace ixrinia.RuntimeClient
{
    /// <summary>
    /// Interface that elements in the UI layers must implement to get keyboard notifications from the IKeyQueue
    /// </summary>
    public interface IKeyIssuer
    {
        /// <summary>
        /// The keyup flag is false on key down and true on key release.
        /// </summary>
        void IssueKey(int vkey, bool keyup);
        /// <summary>
        /// Receives the translated character, separate from the raw key code.
        /// </summary>
        void IssueCharacter(char ch, bool keyup);
    }
}
