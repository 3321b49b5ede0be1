/*
 * A status-bar view model that adds two text properties, Position and Size, each starting empty
 * and raising a change notification only when an assigned value differs from the current one.
 */
using System.Windows;

namespace ixrinia.IDE
{
    public class FormIdentifyStatusBarViewModel : StatusBarViewModel
    {
        public string Position
        {
            get { return m_Position; }
            set { if (value != m_Position) { m_Position = value; OnPropertyChanged("Position"); } }
        }
        private string m_Position = string.Empty;

        public string Size
        {
            get { return m_Size; }
            set { if (value != m_Size) { m_Size = value; OnPropertyChanged("Size"); } }
        }
        private string m_Size = string.Empty;
    }
}
