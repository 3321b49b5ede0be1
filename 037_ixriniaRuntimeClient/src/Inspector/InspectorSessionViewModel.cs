/*
 * Presents a child session object as an inspector value whose Children are filled by a nested
 * InspectorRuntimeEnvironment bound to that session's runtime environment, with top-level globals
 * excluded.
 */
using ixrinia.ApplicationContext.Session;
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient.Inspector
{
    public sealed class InspectorSessionViewModel : InspectorValueViewModel
    {
        private InspectorRuntimeEnvironment Internal { get; }

        public InspectorSessionViewModel(IInspectorWindow inspectorWindow, IModalDialogService modalDialogService, ChildSessionObject childSessionObject)
            : base(inspectorWindow, childSessionObject.Session.RuntimeEnvironment, childSessionObject)
        {
            Internal = new InspectorRuntimeEnvironment(inspectorWindow, modalDialogService, childSessionObject.Session.RuntimeEnvironment, Children, false);
        }
    }
}
