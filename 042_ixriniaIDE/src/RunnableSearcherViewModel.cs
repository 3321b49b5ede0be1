/*
 * Searches macro steps and script sources for the find text. SearchMacro flattens a macro into
 * cells with GetCells, reverses them for an upward search, picks the starting cell against
 * Position with IsAtOrPast and IsCurrent, and writes the first hit into the shared Position.
 * SearchAll copies the runnables, runs Search on a worker task and adds each runnable's matches to
 * Results through the dispatcher of the thread that called it. m_SearchAllCancellation marks the
 * running search and drives IsSearching.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.Utilities;

namespace ixrinia.IDE
{
    /// <summary>
    /// Finds text in macros and scripts. SearchMacro moves Position to the next (or previous, by
    /// Options.Direction) match in one macro, cell by cell: the label, condition, action name and
    /// each argument of every step. SearchAll lists every match in all macros and scripts of the
    /// solution in Results, on a worker thread that StopSearchAll cancels.
    /// </summary>
    public class RunnableSearcherViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// One searchable text of a macro step.
        /// </summary>
        private struct Cell
        {
            public int Line;
            public int Column;
            /// <summary>
            /// -1 for the label, condition and action cells. For an argument cell it is the index
            /// into the step's Parameters.
            /// </summary>
            public int Argument;
            /// <summary>
            /// Can be null, for example when the step has no Info. Readers treat null as empty.
            /// </summary>
            public string Text;
        }

        /// <summary>
        /// Non-null only while a SearchAll runs. Each search gets its own source, so its
        /// continuation can tell whether it is still the current search.
        /// </summary>
        private CancellationTokenSource m_SearchAllCancellation;

        public RunnableSearcherViewModel()
        {
            Options = new FindOptions();
            Position = new FindPosition();
            Results = new ObservableCollection<FindPosition>();
        }

        public FindOptions Options { get; private set; }

        /// <summary>
        /// Where the last search started from and, after a match, the match itself.
        /// </summary>
        public FindPosition Position { get; private set; }

        public ObservableCollection<FindPosition> Results { get; private set; }

        /// <summary>
        /// The text to find (the find options' Find).
        /// </summary>
        public string FindText
        {
            get { return Options.Find; }
            set
            {
                if (value != Options.Find)
                {
                    // Null is stored as empty, which both searches take as nothing to find.
                    Options.Find = value ?? string.Empty;
                    OnPropertyChanged("FindText");
                }
            }
        }

        public bool IsSearching => m_SearchAllCancellation != null;

        /// <summary>
        /// Ordinal comparisons in both cases, so no culture rules apply to matching.
        /// </summary>
        private StringComparison Comparison => Options.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

        /// <summary>
        /// Moves Position to the next match in the macro, going by Options.Direction. With
        /// fromPosition the search starts at Position (past its match, if any); otherwise at the
        /// first (or last) step. Returns false, leaving Position as it was, when there is none.
        /// </summary>
        public bool SearchMacro(Macro macro, bool fromPosition)
        {
            string find = Options.Find;
            if (string.IsNullOrEmpty(find) || macro == null)
                return false;
            bool down = Options.Direction == FindOptions.Directions.Down;
            // Materialized because the list is reversed and indexed below.
            var cells = GetCells(macro).ToList();
            if (!down)
                cells.Reverse();

            int start = 0;
            int offset = -1;
            if (fromPosition)
            {
                // A result of -1 means Position lies past the last cell in this direction, so
                // nothing is left to search.
                start = cells.FindIndex(cell => IsAtOrPast(cell, down));
                if (start < 0)
                    return false;
                // Only the cell holding the previous match resumes from its offset. Any other
                // starting cell is searched whole.
                if (IsCurrent(cells[start]))
                    offset = Position.Offset;
            }

            for (int i = start; i < cells.Count; i++)
            {
                var cell = cells[i];
                string text = cell.Text ?? string.Empty;
                int index;
                if (down)
                {
                    // Starting one past the old offset finds overlapping matches. For example,
                    // "aaa" with "aa" at offset 0 resumes at 1 and finds index 1. A start equal to
                    // the length is allowed, but a larger one would throw in IndexOf.
                    int from = i == start && offset >= 0 ? offset + 1 : 0;
                    index = from > text.Length ? -1 : text.IndexOf(find, from, Comparison);
                }
                else
                {
                    int from = i == start && offset >= 0 ? offset - 1 : text.Length - 1;
                    // LastIndexOf only finds matches that end at or before its start index, so
                    // adding find.Length - 1 lets a match begin at from. For example, "abcabc"
                    // with "abc" at offset 3 gives from 2 and start index 4, and the search finds
                    // 0. An offset of 0 gives from -1, so the search moves on to the next cell.
                    index = from < 0 || text.Length == 0 ? -1 : text.LastIndexOf(find, Math.Min(from + find.Length - 1, text.Length - 1), Comparison);
                    // Keeps the previous match and anything after it from being reported again in
                    // an upward search.
                    if (index >= 0 && i == start && offset >= 0 && index >= offset)
                        index = -1;
                }
                if (index >= 0)
                {
                    // Position changes only on a hit, so a failed search leaves the last match as
                    // the resume point.
                    Position.Name = macro.Name;
                    Position.Item = macro;
                    Position.Line = cell.Line;
                    Position.Column = cell.Column;
                    Position.Argument = cell.Argument;
                    Position.Offset = index;
                    Position.Length = find.Length;
                    Position.Text = text;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lists every match of FindText in the runnables of the manager.
        /// </summary>
        public void SearchAll(IRunnableManager runnableManager)
        {
            // Any running search is cancelled before Results is cleared for the new one.
            StopSearchAll();
            Results.Clear();
            string find = Options.Find;
            if (string.IsNullOrEmpty(find) || runnableManager == null)
                return;
            // Copied on the calling thread, so the worker never enumerates the manager's
            // collection.
            var runnables = runnableManager.Runnables.ToList();
            // Captured now, so option changes during the search do not affect it.
            var comparison = Comparison;
            // Results is only ever changed through this dispatcher, which belongs to the calling
            // thread.
            var dispatcher = Dispatcher.CurrentDispatcher;
            var cancellation = new CancellationTokenSource();
            m_SearchAllCancellation = cancellation;
            OnPropertyChanged("IsSearching");

            Task.Run(() =>
            {
                foreach (var runnable in runnables)
                {
                    // Cancellation is checked between runnables only, so a runnable that is being
                    // searched is finished first.
                    if (cancellation.IsCancellationRequested)
                        break;
                    // ToList runs the lazy Search on the worker, leaving only the adding to the
                    // dispatcher thread.
                    var found = Search(runnable, find, comparison).ToList();
                    if (found.Count > 0)
                        dispatcher.Invoke(() =>
                        {
                            foreach (var position in found)
                                Results.Add(position);
                        });
                }
            }, cancellation.Token).ContinueWith(task => dispatcher.Invoke(() =>
            {
                // The continuation runs however the task ends. It clears the flag only if
                // StopSearchAll or a newer SearchAll has not already replaced this source.
                if (m_SearchAllCancellation == cancellation)
                {
                    m_SearchAllCancellation = null;
                    OnPropertyChanged("IsSearching");
                }
            }));
        }

        public void StopSearchAll()
        {
            if (m_SearchAllCancellation != null)
            {
                m_SearchAllCancellation.Cancel();
                // Cleared at once, so IsSearching turns false without waiting for the worker to
                // end.
                m_SearchAllCancellation = null;
                OnPropertyChanged("IsSearching");
            }
        }

        public void Dispose()
        {
            StopSearchAll();
        }

        /// <summary>
        /// Every match in a script (by line; Offset counts from the start of the source) or in a
        /// macro (by step and cell).
        /// </summary>
        private static IEnumerable<FindPosition> Search(IRunnable runnable, string find, StringComparison comparison)
        {
            if (runnable is IScript script)
            {
                string source = script.Source ?? string.Empty;
                int lineStart = 0;
                // Splitting on '\n' leaves any '\r' at the end of the line.
                string[] lines = source.Split('\n');
                for (int line = 0; line < lines.Length; line++)
                {
                    string text = lines[line];
                    // Moving on by index + 1 also reports overlapping matches.
                    for (int index = text.IndexOf(find, comparison); index >= 0; index = text.IndexOf(find, index + 1, comparison))
                    {
                        // Column is the index in the untrimmed line, while Text is trimmed for
                        // display.
                        yield return new FindPosition
                        {
                            Name = runnable.Name,
                            Item = runnable,
                            Line = line,
                            Column = index,
                            Offset = lineStart + index,
                            Length = find.Length,
                            Text = text.Trim()
                        };
                    }
                    lineStart += text.Length + 1;
                }
            }
            else if (runnable is Macro macro)
            {
                foreach (var cell in GetCells(macro))
                {
                    string text = cell.Text ?? string.Empty;
                    for (int index = text.IndexOf(find, comparison); index >= 0; index = text.IndexOf(find, index + 1, comparison))
                    {
                        yield return new FindPosition
                        {
                            Name = runnable.Name,
                            Item = runnable,
                            Line = cell.Line,
                            Column = cell.Column,
                            Argument = cell.Argument,
                            Offset = index,
                            Length = find.Length,
                            Text = text
                        };
                    }
                }
            }
        }

        private static IEnumerable<Cell> GetCells(Macro macro)
        {
            for (int line = 0; line < macro.Actions.Count; line++)
            {
                var action = macro.Actions[line];
                // The label, condition, action and arguments are yielded in that order for each
                // step, and this order is the search order.
                yield return new Cell { Line = line, Column = (int)MacroDetailsView.Columns.Label, Argument = -1, Text = action.Label };
                yield return new Cell { Line = line, Column = (int)MacroDetailsView.Columns.Condition, Argument = -1, Text = action.Condition };
                yield return new Cell { Line = line, Column = (int)MacroDetailsView.Columns.Action, Argument = -1, Text = action.Info?.Name };
                for (int argument = 0; argument < action.Parameters.Count; argument++)
                    yield return new Cell { Line = line, Column = (int)MacroDetailsView.Columns.Arguments, Argument = argument, Text = action.Parameters[argument].Value };
            }
        }

        private bool IsCurrent(Cell cell)
        {
            // In the arguments column, a Position with no argument index (below 0) matches any
            // argument cell.
            return cell.Line == Position.Line && cell.Column == Position.Column &&
                (cell.Column != (int)MacroDetailsView.Columns.Arguments || Position.Argument < 0 || cell.Argument == Position.Argument);
        }

        /// <summary>
        /// True for the cell Position is in, or the first one after it in the search direction.
        /// </summary>
        private bool IsAtOrPast(Cell cell, bool down)
        {
            // Cells are ordered by step first, then by column, then by argument index.
            int compare = cell.Line.CompareTo(Position.Line);
            if (compare == 0)
                compare = Math.Max(cell.Column, (int)MacroDetailsView.Columns.Label).CompareTo(Math.Max(Position.Column, (int)MacroDetailsView.Columns.Label));
            // Argument indexes are compared only when both are in the arguments column and
            // Position has an index. Otherwise every argument cell of that step counts as at
            // Position.
            if (compare == 0 && cell.Column == (int)MacroDetailsView.Columns.Arguments && Position.Argument >= 0)
                compare = cell.Argument.CompareTo(Position.Argument);
            // Equal counts as at or past in both directions, so the cell holding Position is
            // searched again, from its offset.
            return down ? compare >= 0 : compare <= 0;
        }
    }
}
