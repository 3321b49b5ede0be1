/*
 * Holds an ordered, read-only snapshot of host screens: the constructor copies the given sequence
 * into a private list, enumeration yields that list in the same order, and the first element is
 * treated as the top screen.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ixrinia.Recognition
{
    public class HostScreenHistory : IEnumerable<HostScreen>
    {
        public HostScreenHistory() : this(new HostScreen[0])
        {
        }

        public HostScreenHistory(IEnumerable<HostScreen> screens )
        {
            HostScreens = new List<HostScreen>(screens);
        }

        public HostScreen ScreenAtTop
        {
            // An empty history gives the default value here instead of throwing.
            get { return HostScreens.FirstOrDefault(); }
        }

        private List<HostScreen> HostScreens { get; }

        public IEnumerator<HostScreen> GetEnumerator()
        {
            return HostScreens.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
