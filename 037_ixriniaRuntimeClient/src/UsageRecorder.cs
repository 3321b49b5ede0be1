/*
 * Records a session's activity as one XML element per line: connects, disconnects, each received
 * non-design screen with its full presentation space, the fields the user touched, and each screen
 * sent with an AID key. The constructor subscribes to display manager and host session events, so
 * recording starts as soon as the object exists. A received screen becomes the tracked screen and
 * has field event tracking rebound to it. Focus and change events collect distinct fields, which
 * are written as used elements just before the sent element. Output goes to the supplied callback
 * or, without one, is appended to a per-user file next to the solution settings file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Xml.Linq;
using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.RuntimeClient.TransactionRecorder;
using ixrinia.Utilities;
using ixrinia.Utilities.UI;
using ixrinia.Resources;

namespace ixrinia.RuntimeClient
{
    public class UsageRecorder
    {
        /// <summary>
        /// Static, so every recorder in the process serializes its file appends through this one
        /// lock, even when the recorders write to different files.
        /// </summary>
        private static readonly object s_RecordingFileLock = new object();

        private string m_RecordingFile;
        private Fields.IScreen m_Screen;
        private ObservableEventTriggeredCollection<Field> m_EventsTriggered;
        private readonly ApplicationContext.IDisplayManager m_DisplayManager;
        private readonly IRuntimeSolution m_Solution;
        private readonly Action<string> m_RecordFunc;
        /// <summary>
        /// Fields touched on the current screen since the last send, kept free of duplicates by
        /// AddUsedField.
        /// </summary>
        private readonly List<Fields.IField> m_UsedFields = new List<Fields.IField>();

        public string RecordingFile
        {
            get
            {
                // Resolved lazily and cached once found; while the solution has no settings file
                // name it stays null, and WriteLine then drops its text. Example: Settings.xml for
                // user U becomes Settings.U.nlrecording, made absolute by DataPathResolver.
                if (m_RecordingFile is null)
                {
                    if (!string.IsNullOrEmpty(m_Solution?.SettingsFileName))
                    {
                        this.m_RecordingFile = DataPathResolver.RelativeToAbsolute(Path.ChangeExtension(m_Solution.SettingsFileName, $".{Environment.UserName}.nlrecording"));
                    }
                }

                return m_RecordingFile;
            }
        }

        public UsageRecorder(ApplicationContext.IDisplayManager displayManager, IRuntimeSolution solution, Action<string> recordFunc = null)
        {
            this.m_DisplayManager = displayManager;
            this.m_Solution = solution;
            this.m_RecordFunc = recordFunc;

            displayManager.DisplayHostSession.Connected += OnConnected;
            displayManager.DisplayHostSession.Disconnected += OnDisconnected;
            displayManager.ReceivedScreen += OnReceivedScreen;
            displayManager.SendScreen += OnSendScreen;
        }

        private void OnConnected(Communications.Connection connection)
        {
            WriteConnected(connection);
        }

        private void OnDisconnected(Communications.Connection connection, ExceptionDispatchInfo c)
        {
            WriteDisconnected();
        }

        private void OnReceivedScreen(object sender, ScreenEventArgs e)
        {
            // Screens that arrive while the host is busy are skipped entirely, so they neither
            // replace m_Screen nor reset field tracking.
            if (this.m_DisplayManager.DisplayHostSession.IsHostBusy)
            {
                return;
            }

            if (e.Screen is null)
            {
                return;
            }

            // exclude recording any design mode screens.
            if (e.Screen.IsDesignMode)
            {
                return;
            }

            // Stored as the tracked screen so AddUsedField can tell when a later event comes from
            // a different screen.
            this.m_Screen = e.Screen;
            
            WriteScreenReceived(e.Screen);

            
            BindRecordingEvents(e.Screen);
        }

        private void OnSendScreen(object sender, SendScreenEventArgs e)
        {
            // A send without an AID key writes nothing and keeps the collected fields for the next
            // send.
            if (e.Key == VirtualKey.NONE)
            {
                return;
            }

            foreach (var field in m_UsedFields)
            {
                WriteFieldUsed(field);
            }

            // Cleared after writing so each used element appears only once, in the send that
            // followed the edit.
            m_UsedFields.Clear();


            WriteScreenSent(e.Screen, Utilities.UI.KeyHelper.ToString(e.Key));
        }

        private void BindRecordingEvents(IScreen screen)
        {
            try
            {
                // The previous tracker is disposed before a new one is made. Any exception here is
                // swallowed, leaving field use on this screen untracked instead of stopping the
                // recorder.
                m_EventsTriggered?.Dispose();
                m_EventsTriggered = new ObservableEventTriggeredCollection<Field>(screen.Fields);
                m_EventsTriggered.CollectionItemChanged += OnEventTriggeredCollectionItemChanged;
            }
            catch (Exception)
            {
                // ignore
            }
        }

        private void OnEventTriggeredCollectionItemChanged(object sender, CollectionItemEventTriggeredEventArgs<Field> args)
        {
            var field = args.Item;
            var eventName = args.EventName;
            // Only focus and change events matter. Focus records the display manager's active
            // control, not the event's field; change falls through to the protection checks below.
            switch (eventName)
            {
                case nameof(ITextBoxField.OnGotFocus):
                    OnFocusChanged();
                    return;
                case nameof(ITextBoxField.OnChange):
                    break;
                default:
                    return;
            }

            // For a grid, the cell in the event state is mapped back to the screen field at its
            // host row and column, and only that field is recorded, if it is unprotected. A grid
            // change without a cell state is ignored.
            if (field is IDataGridField && args.State is DataGridCell cell)
            {
                var cellField = field.Screen.FindFieldByRowCol(cell.HostRow, cell.HostColumn) as Field;

                if (cellField != null && !cellField.IsProtected)
                {
                    OnFieldChanged(cellField);
                }
            }
            else if (!(field is IDataGridField) && !field.IsProtected)
            {
                OnFieldChanged(args.Item);
            }


        }

        private void OnFieldChanged(Fields.IField field)
        {
            AddUsedField(field);
        }

        private void OnFocusChanged()
        {
            var activeField = m_DisplayManager.ActiveScreen?.ActiveControl;

            if (activeField is null)
            {
                return;
            }

            AddUsedField(activeField);
        }

        private void AddUsedField(Fields.IField field)
        {
            // A field from a screen other than the tracked one first discards the collected list,
            // so used fields never mix screens.
            if (m_Screen != field.Screen)
            {
                m_UsedFields.Clear();
                m_Screen = field.Screen;
            }

            // Two fields count as the same when row, column and host length all match; the first
            // one added is kept.
            var usedField = m_UsedFields.FirstOrDefault(f => f.Row == field.Row && f.Column == field.Column && f.HostLength == field.HostLength);

            if (usedField is null)
            {
                m_UsedFields.Add(field);
            }
        }

        private void WriteConnected(Communications.Connection connection)
        {
            var xml = new XElement("connected", new XAttribute("ccsid", connection.RegionInfo.HostCodePage));
            WriteLine(xml.ToString());
        }

        private void WriteDisconnected()
        {
            var xml = new XElement("disconnected");
            WriteLine(xml.ToString());
        }

        private void WriteScreenReceived(Fields.IScreen screen)
        {
            var xml = new XElement("received",
                new XAttribute("rows", screen.PsRows),
                new XAttribute("columns", screen.PsCols),
                new XAttribute("ccsid", screen.CCSID),
                new XAttribute("cursor", screen.HostCursorPosition),
                new XAttribute("homeCursor", screen.HostHomeCursorPosition));

            var attrBuil = new StringBuilder();

            // Each presentation space cell becomes eight uppercase hex digits, written row by row
            // with no separator. A 24 by 80 screen gives 1920 cells and 15360 characters of
            // element text.
            for (int row = 0; row < screen.PsRows; row++)
            {
                for (int col = 0; col < screen.PsCols; col++)
                {
                    var index = row * screen.PsCols + col;

                    attrBuil.Append(string.Format("{0:X8}", screen.PS[index]));
                }
            }

            xml.Value = attrBuil.ToString();

            WriteLine(xml.ToString());
        }

        private void WriteScreenSent(Fields.IScreen screen, string aidKey)
        {
            var xml = new XElement("sent", new XAttribute("cursor", screen.HostCursorPosition), new XAttribute("aidkey", aidKey));
            WriteLine(xml.ToString());
        }

        private void WriteFieldUsed(Fields.IField field)
        {
            var xml = new XElement("used");
            // Added fields are identified by ID, all others by host row and column.
            if (field.IsAdded)
            {
                xml.SetAttributeValue("id", field.ID.ToString());
            }
            else
            {
                xml.SetAttributeValue("row", field.HostRow);
                xml.SetAttributeValue("column", field.HostColumn);
            }

            if (!string.IsNullOrEmpty(field.Name))
            {
                xml.SetAttributeValue("name", field.Name);
            }

            WriteLine(xml.ToString());
        }

        public void WriteLine(string text)
        {
            // A supplied callback receives every line as-is and bypasses the timestamp, the lock
            // and the file.
            if (m_RecordFunc != null)
            {
                m_RecordFunc(text);
            }
            else
            {
                lock (s_RecordingFileLock)
                {
                    var recordingFile = this.RecordingFile;
                    if (recordingFile is null)
                    {
                        return;
                    }

                    var line = System.DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss.fff] ") + text;
                    var utf16 = Encoding.Unicode;
                    var utf8 = Encoding.UTF8;
                    var utf16Bytes = utf16.GetBytes(line);
                    // The text is encoded to UTF-16, converted to UTF-8 bytes and decoded back to
                    // a string; the StreamWriter then encodes that string itself, as UTF-8 by
                    // default.
                    var utf8Bytes = Encoding.Convert(utf16, utf8, utf16Bytes);
                    var utf8Chars = new char[utf8.GetCharCount(utf8Bytes, 0, utf8Bytes.Length)];
                    utf8.GetChars(utf8Bytes, 0, utf8Bytes.Length, utf8Chars, 0);
                    var utf8Line = new string(utf8Chars);
                    // The file is opened in append mode and closed on every line, so each write is
                    // flushed and nothing holds the file between calls.
                    using (var sw = new StreamWriter(recordingFile, true))
                    {
                        sw.WriteLine(utf8Line);
                    }
                }
            }
        }
    }
}
