using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ixrinia.Repository;
using ixrinia.Runtime;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
    /// <summary>
    /// The debugger panel of a macro or script view: the debugger's state and, at a break, the
    /// call stack. The panel is shown only while the runtime is running or stopped in the
    /// debugger. Opening a frame brings its runnable's open view forward at the frame's line.
    /// </summary>
    public class DebuggerPanelViewModel : ViewModelBase
    {
        private DebugState m_State = DebugState.Inactive;
        private IList<CallStackFrame> m_CallStack;
        private CallStackFrame m_SelectedFrame;
        private readonly IDetailsPaneViewModel m_DetailsPane;
        private readonly RunnableManager m_RunnableManager;

        public DebuggerPanelViewModel(IDetailsPaneViewModel detailsPane, IDeveloperRuntimeClient debugger, RunnableManager runnableManager)
        {
            m_DetailsPane = detailsPane;
            m_RunnableManager = runnableManager;
            OpenFrameCommand = new DelegateCommand(p => OpenFrame(p as CallStackFrame ?? SelectedFrame), p => (p as CallStackFrame ?? SelectedFrame) != null);
        }

        public DelegateCommand OpenFrameCommand { get; private set; }

        public DebugState State
        {
            get { return m_State; }
            private set
            {
                if (value != m_State)
                {
                    m_State = value;
                    OnPropertyChanged("State");
                    OnPropertyChanged("Visibility");
                }
            }
        }

        /// <summary>
        /// Visible while the runtime runs or is stopped in the debugger.
        /// </summary>
        public Visibility Visibility => State == DebugState.Inactive || State == DebugState.Completed || State == DebugState.Unloaded
            ? Visibility.Collapsed : Visibility.Visible;

        /// <summary>
        /// The frames at the last break, innermost (depth 0) first; empty while not stopped.
        /// </summary>
        public IList<CallStackFrame> CallStack
        {
            get { return m_CallStack ?? (m_CallStack = new List<CallStackFrame>()); }
            set
            {
                m_CallStack = value?.OrderBy(frame => frame.Depth).ToList() ?? new List<CallStackFrame>();
                OnPropertyChanged("CallStack");
                SelectedFrame = m_CallStack.FirstOrDefault();
            }
        }

        public CallStackFrame SelectedFrame
        {
            get { return m_SelectedFrame; }
            set
            {
                if (value != m_SelectedFrame)
                {
                    m_SelectedFrame = value;
                    OnPropertyChanged("SelectedFrame");
                }
            }
        }

        public void Show(DebugState state)
        {
            State = state;
        }

        private void OpenFrame(CallStackFrame frame)
        {
            var runnable = m_RunnableManager?.Find(frame.Runnable);
            if (runnable == null)
                return;
            var view = m_DetailsPane.Find(runnable);
            if (view == null)
                return;
            m_DetailsPane.BringIntoView(view);
            (view as RunnableDetailsViewModel)?.GotoLine((int)frame.Line);
        }
    }
}
