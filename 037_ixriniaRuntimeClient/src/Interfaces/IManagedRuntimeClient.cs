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
        ChangeHistoryView,
        Designer = DesignerView,
        Identify = IdentifyView,
        // More names the IDE uses; Record opens a form on whatever tab it opens with.
        Design = DesignerView,
        GenerateDDS = GenerateDDSView,
        ChangeManagement = ChangeHistoryView,
        Record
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
