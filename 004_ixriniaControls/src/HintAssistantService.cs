namespace ixrinia.Controls
{
    /// <summary>
    /// Lets view models show notes and errors without knowing the HintAssistant control.
    /// </summary>
    public interface IHintAssistantService
    {
        void ShowNote(string message);

        void ShowError(string message);
    }

    /// <summary>
    /// Shows through HintAssistant.Current; nothing shows while no HintAssistant exists.
    /// </summary>
    public class HintAssistantService : IHintAssistantService
    {
        public void ShowNote(string message)
        {
            HintAssistant.Current?.ShowNote(message);
        }

        public void ShowError(string message)
        {
            HintAssistant.Current?.ShowError(message);
        }
    }
}
