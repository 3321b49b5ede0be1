/*
 * Code-behind for the Client user control; it only loads its XAML.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;

namespace ixrinia.SmartFrame
{
    public partial class Client : UserControl
    {
        public Client()
        {
            this.InitializeComponent();
        }
    }
}
