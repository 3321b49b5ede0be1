/*
 * Handles a session's requests: reading display state, applying input, running script functions
 * and playing transactions by name.
 */
namespace obderio.Web
{
    public interface ISessionRequestHandler
    {
        DisplayState GetDisplayState();
        void ProcessInput(ActionConversionResult action);

        object RunScript(string scriptName, string functionName, object[] arguments);

        string[] PlayTransaction(string transactionName, string[] inArguments);
    }
}
