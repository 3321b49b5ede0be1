namespace ixrinia.IDE
{
    #region Namespaces
    using System.Linq;
    using ixrinia.Repository;
    using ixrinia.Runtime;
    using ixrinia.Utilities;
    #endregion Namespaces

    /// <summary>
    /// The editor of one script: its source text, the caret line and column the editor reports,
    /// the range the find panel selects, and breakpoints on the caret line.
    /// </summary>
    public sealed class ScriptDetailsViewModel : RunnableDetailsViewModel
    {
        private int m_Line;
        private int m_Column;
        private ScintillaNet.Range m_SelectedCodeRange;

        public ScriptDetailsViewModel(IDetailsPaneViewModel detailsPane, IDeveloperRuntimeClient debugger, Script script)
            : base(detailsPane, debugger, ServiceProvider.Current.GetService<SidRepository>().RunnableManager, script)
        {
            // The script is added to the recent-items list only when it is persistent.
            if (script is IDbRunnable runnable && runnable.IsPersistent)
            {
                this.UpdateMRUList(runnable);
            }
        }

        private Script Script => (Script)Runnable;

        public override string RunnableTypeName => "Script";

        public override string TabIconImagePath => "{lookScriptImage}";

        /// <summary>
        /// The script source; an edit marks the script changed.
        /// </summary>
        public string Code
        {
            get => Script.Source;
            set
            {
                if (Script.Source == value || IsReadOnly)
                {
                    return;
                }
                Script.Source = value;
                ((IDbRunnable)Runnable).IsChanged = true;
                ChangeState = EnumChanged.HasChanged;
                OnPropertyChanged(nameof(Code));
            }
        }

        /// <summary>
        /// The caret line (0-based), kept in step with the editor.
        /// </summary>
        public int Line
        {
            get => m_Line;
            set => SetProperty(ref m_Line, value);
        }

        public int Column
        {
            get => m_Column;
            set => SetProperty(ref m_Column, value);
        }

        /// <summary>
        /// The text range the editor selects (set by Find All).
        /// </summary>
        public ScintillaNet.Range SelectedCodeRange
        {
            get => m_SelectedCodeRange;
            set => SetProperty(ref m_SelectedCodeRange, value);
        }

        public override void GotoLine(int line)
        {
            Line = line;
        }

        protected override bool CanToggleBreakPoint => true;

        /// <summary>
        /// Removes the breakpoint on the caret line, or sets one there.
        /// </summary>
        protected override void ToggleBreakPoint()
        {
            // Matched by line, as the editor's margin does: its breakpoints carry the line's offset and length.
            var breakPoint = RunnableBreakPoints.FirstOrDefault(item => item.LineNumber == Line);
            if (breakPoint != null)
            {
                RunnableBreakPoints.Remove(breakPoint);
            }
            else
            {
                RunnableBreakPoints.Add(new BreakPoint(Runnable.Name, Line));
            }
        }
    }
}
