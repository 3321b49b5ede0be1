using ixrinia.ApplicationContext;

namespace ixrinia.RuntimeClient.Interfaces
{
    /// <summary>
    /// Selects how a screen is shown; passed with ShowScreen and ShowHostScreen.
    /// </summary>
    public enum FormViewMode
    {
        DesignerView,
        IdentifyView,
        GenerateDDSView,
        ChangeHistoryView
    }

    /// <summary>
    /// Adds display, keyboard and window placement on top of the basic runtime client contract.
    /// </summary>
    public interface IManagedRuntimeClient : IRuntimeClient, IRuntimeClientPosition
    {
        IDisplayManager DisplayManager { get; }

        IKeyboardBuffer KeyboardBuffer { get; }
    }
}
