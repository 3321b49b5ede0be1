/*
 * Initializes the application's markup components, then registers it with the crash handler.
 */
using ixrinia.CrashReporter;

namespace ixrinia.SmartFrame
{
    public partial class App
    {
        public App()
        {
            InitializeComponent();

            CrashHandler.Register(this);
        }
    }
}
