/*
 * A view model for a named group with a show/hide flag that starts true and raises a change
 * notification only when the value actually changes.
 */
using ixrinia.Utilities;


namespace ixrinia.IDE
{
   public class UsageGroup:ViewModelBase
    {
        public string Name { get; private set; }

        bool m_IsShown=true;
        public bool IsShown
        {
            get { return m_IsShown; }
            set
            {
                if (value != m_IsShown)
                {
                    m_IsShown = value;
                    OnPropertyChanged("IsShown");
                }
            }
        }
    
        public UsageGroup(string name) {
            Name = name;
            IsShown = true;

        }

    }
}
