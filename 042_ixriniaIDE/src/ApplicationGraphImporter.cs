/*
 * Builds an application graph from recorded terminal sessions by replaying each imported file line
 * by line on a background worker; every screen it yields becomes or reuses a graph node linked
 * from the previous screen. Import fills a queue and starts the worker behind a progress dialog.
 * ImportWorker drains the queue and sends each line to ImportRecording (timestamped XML events) or
 * ImportNll (a list of screen files), while .log files are first converted by an external program
 * and queued again as a temporary recording. Received screens are built on the UI thread and
 * passed to CreateGraphNodeFromScreen, which sets CurrentGraphNode, LastReceivedScreen and its
 * timestamp, the state that later used-field and sent events add usage to. Completed is raised
 * once the queue is drained, cancelled or stopped by an error.
 */
using ixrinia.ApplicationContext;
using ixrinia.Communications;
using ixrinia.IDE.Dialogs;
using ixrinia.Recognition;
using ixrinia.Repository.Interfaces;
using ixrinia.Resources;
using ixrinia.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using RegionInfo = ixrinia.Utilities.RegionInfo;
using DateTime = System.DateTime;

namespace ixrinia.IDE
{
    // ApplicationGraphImporter

    public class ApplicationGraphImporter
    {
        /// <summary>
        /// One queued input: FileName is the name shown in progress and error messages and the base
        /// for resolving .nll entries, while TempFileName, when set, is the file actually read and
        /// afterwards deleted.
        /// </summary>
        public class ImportQueueItem
        {
            public string FileName;
            public string TempFileName;
            public ImportQueueItem(string fileName, string tempFileName = null)
            {
                FileName = fileName;
                TempFileName = tempFileName;
            }
        }

        public ApplicationGraphViewModel Graph { get; private set; }
        public UsageGroup Group { get; private set; }
        /// <summary>
        /// Filled by Import and drained by ImportWorker; ImportPrestoLog appends to it during the
        /// drain, so it can grow while being consumed.
        /// </summary>
        public Queue<ImportQueueItem> FileQueue { get; private set; }
        /// <summary>
        /// Count of files passed to Import; converted logs queued later are not added, so the
        /// progress text keeps the user's count.
        /// </summary>
        public int FileCount { get; private set; }
        public string FileName { get; private set; }
        /// <summary>
        /// Incremented once per file read as text; a .log item does not increment it but its
        /// converted temporary file does, so each user file counts once.
        /// </summary>
        public int FileProgress { get; private set; }
        public string NlFileName { get; private set; }
        /// <summary>
        /// Timestamp of the recording line being imported; .nll lines carry none, so it keeps its
        /// earlier value there.
        /// </summary>
        public DateTime TimeStamp { get; private set; }
        public Screen LastReceivedScreen { get; private set; }
        public DateTime LastReceivedScreenTimeStamp { get; private set; }
        /// <summary>
        /// Aid key of the most recent sent event; CreateGraphNodeFromScreen stores it on the link
        /// to the next received screen.
        /// </summary>
        public string LastAidKey { get; private set; }
        /// <summary>
        /// Node of the screen currently shown in the replay; null at the start of each file and
        /// after a connect or disconnect, which makes the next new screen hang off the graph's root
        /// node.
        /// </summary>
        private GraphNode CurrentGraphNode { get; set; }

        /// <summary>
        /// Raised with the node as sender after each screen is added or revisited; it runs inside
        /// the UI-thread dispatcher call.
        /// </summary>
        public event EventHandler Imported;
        /// <summary>
        /// Raised on the worker thread when ImportWorker finishes, also after cancellation or an
        /// error.
        /// </summary>
        public event EventHandler Completed;

        public ApplicationGraphImporter(ApplicationGraphViewModel graph)
        {
            Graph = graph;
        }

        public void Import(UsageGroup group, string[] fileNames)
        {
            // Replaces any earlier queue and counters, so one importer handles one batch at a
            // time, and all usage in the batch is recorded under this group.
            Group = group;
            FileQueue = new Queue<ImportQueueItem>();
            foreach (string fileName in fileNames)
            {
                FileQueue.Enqueue(new ImportQueueItem(fileName));
            }
            FileCount = fileNames.Length;
            FileProgress = 0;

            var dlg = new ProgressDialog();
            dlg.Owner = Application.Current.MainWindow;
            dlg.DialogText = UIStrings.Importing;
            dlg.IsCancellingEnabled = true;
            dlg.ShowProgressBar = true;
            dlg.ProgressBarIncrement = 1;
            // The dialog runs ImportWorker on a BackgroundWorker; its progress reports drive the
            // bar and text, and its cancel button sets CancellationPending.
            dlg.RunWorkerThread(ImportWorker);
        }

        private void ImportWorker(BackgroundWorker worker)
        {
            try
            {
                // Cancellation is checked here and before each line, so a cancel takes effect
                // within one line; the queue count is re-read each pass because ImportPrestoLog
                // can add to it.
                while (!worker.CancellationPending && FileQueue.Count > 0)
                {
                    // Per-file state is cleared, so a new file never links its first screen to the
                    // previous file's last one.
                    CurrentGraphNode = null;
                    NlFileName = null;
                    LastReceivedScreen = null;
                    ImportQueueItem item = FileQueue.Dequeue();
                    FileName = item.FileName;
                    // The converted temporary file is read when present, while FileName keeps the
                    // user's name for display.
                    string fileName = string.IsNullOrEmpty(item.TempFileName) ? item.FileName : item.TempFileName;
                    long fileLength = new FileInfo(fileName).Length;
                    // The extension picks the parser: .log is converted, .nll is a list of screen
                    // files, and anything else, including the .tmp name of a converted log, is a
                    // recording.
                    string fileExtension = Path.GetExtension(fileName).ToLower();
                    if (fileExtension == ".log")
                    {
                        // A log being converted reports 0% because the conversion gives no
                        // progress of its own.
                        ShowProgress(worker, 0, 100);
                        ImportPrestoLog(fileName);
                    }
                    else
                    {
                        using (TextReader tr = new StreamReader(fileName, Encoding.Default))
                        {
                            int offset = 0;
                            string line;
                            while ((line = tr.ReadLine()) != null)
                            {
                                if (worker.CancellationPending)
                                {
                                    break;
                                }
                                // Adds one for the line break that ReadLine strips, so the
                                // percentage follows characters read; with two-character line
                                // breaks or multibyte text it is only an estimate.
                                offset += line.Length + 1;
                                ShowProgress(worker, offset, fileLength);
                                if (fileExtension == ".nll")
                                {
                                    ImportNll(line);
                                }
                                else
                                {
                                    ImportRecording(line);
                                }
                            }
                            tr.Close();
                            FileProgress++;
                        }
                        // Only the temporary output of a conversion is deleted, never a file the
                        // user chose.
                        if (!string.IsNullOrEmpty(item.TempFileName))
                        {
                            File.Delete(item.TempFileName);
                        }
                    }
                }
                // Sets the bar to 100 with empty text once the loop ends, whether drained or
                // cancelled.
                worker.ReportProgress(100, "");
            }
            catch (Exception ex)
            {
                // Any exception, such as malformed XML or screen data, ends the whole batch and
                // leaves the remaining queued files unimported; the message box goes through the
                // dispatcher because this code runs on the worker thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    string msg = string.Format("Importing file \"{0}\" has failed:\n\n{1}", Path.GetFileName(FileName), ex.Message);
                    MessageBox.Show(msg, UIStrings.MenuImportRecording, MessageBoxButton.OK, MessageBoxImage.Error);
                });
            }
            if (Completed != null)
            {
                Completed.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Example: with FileProgress 1, FileCount 3 and offset 512 of 2048, the text names the
        /// second of three files and the bar reports 25; the .nll entry name and the last screen's
        /// title are appended when known.
        /// </summary>
        private void ShowProgress(BackgroundWorker worker, int offset, long length)
        {
            string msg = string.Format(UIStrings.ImportFileOf, FileProgress + 1, FileCount);
            msg += " - ";
            msg += Path.GetFileName(FileName);
            if (NlFileName != null)
            {
                msg += " (";
                msg += Path.GetFileName(NlFileName);
                msg += ")";
            }
            if (LastReceivedScreen != null)
            {
                msg += "\n\n";
                msg += LastReceivedScreen.Title;
            }
            double percentDone = (offset * 100.0) / length;
            worker.ReportProgress((int)percentDone, msg);
        }

        private void ImportRecording(string line)
        {
            // Lines too short to hold a timestamp and an XML element are skipped, including blank
            // lines.
            if (line.Length < 30) return;
            // Expected layout: one leading character, a 23-character timestamp from index 1, two
            // separator characters, then the XML event from index 26; ParseExact throws if those
            // characters don't match the pattern, which aborts the import.
            TimeStamp = DateTime.ParseExact(
                line.Substring(1, 23),
                "yyyy-MM-dd HH:mm:ss.fff",
                CultureInfo.InvariantCulture);
            XDocument doc = XDocument.Parse(line.Substring(26));
            XElement e = doc.Root;

            // Each line holds one event whose root element name selects the handler; unknown
            // events are ignored.
            switch (e.Name.LocalName)
            {
                case "connected":
                    ImportConnected(e);
                    break;

                case "disconnected":
                    ImportDisonnected(e);
                    break;

                case "received":
                    ImportReceivedScreen(e);
                    break;

                case "used":
                    ImportUsedField(e);
                    break;

                case "sent":
                    ImportSentScreen(e);
                    break;

                default:
                    // ignore
                    break;
            }
        }

        private void ImportConnected(XElement element)
        {
            // A connect or disconnect breaks the screen chain, so the next received screen is not
            // linked from the screen before the break.
            CurrentGraphNode = null;
        }

        private void ImportDisonnected(XElement element)
        {
            CurrentGraphNode = null;
        }

        private void ImportReceivedScreen(XElement element)
        {
            // Attributes are optional: a missing size means 24 by 80, a missing code page means
            // 37, and a missing home cursor equals the cursor.
            int rows = 24;
            if (element.Attribute("rows") != null)
            {
                rows = int.Parse(element.Attribute("rows").Value);
            }
            int cols = 80;
            if (element.Attribute("columns") != null)
            {
                cols = int.Parse(element.Attribute("columns").Value);
            }
            int ccsid = 37;
            if (element.Attribute("ccsid") != null)
            {
                ccsid = int.Parse(element.Attribute("ccsid").Value);
            }
            int cursorOffset = 0;
            if (element.Attribute("cursor") != null)
            {
                cursorOffset = int.Parse(element.Attribute("cursor").Value);
            }
            int homeCursorOffset = cursorOffset;
            if (element.Attribute("homeCursor") != null)
            {
                homeCursorOffset = int.Parse(element.Attribute("homeCursor").Value);
            }
            string screenId = "";
            if (element.Attribute("screenId") != null)
            {
                screenId = element.Attribute("screenId").Value;
            }
            RegionInfo regionInfo = new RegionInfo();
            regionInfo.HostCodePage = (short)ccsid;
            int count = rows * cols;
            // The element text holds one 8-hex-digit cell per position, row by row; a 24 by 80
            // screen has 1920 cells and so needs exactly 15360 characters, and any other length
            // throws.
            if (element.Value.Length != count * 8)
                throw new Exception("Invalid PS data length");
            uint[] data = new uint[count];
            for (int i = 0; i < count; i++)
            {
                string hex = element.Value.Substring(i * 8, 8);
                data[i] = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
            PresentationSpace presentationSpace = new PresentationSpace(cols, rows, data);
            HostScreenData hostScreenData = new HostScreenData(presentationSpace, regionInfo, -1, cursorOffset, homeCursorOffset);
            // The screen is built and the graph changed on the UI thread; Invoke waits for that,
            // so the next line is not parsed before this screen has become current.
            Application.Current.Dispatcher.Invoke(() =>
            {
                Screen screen = Graph.Solution.ScreenFactory.CreateScreen(hostScreenData, RecognitionFlags.GenerateFieldNames);
                // A recorded screenId is applied as the screen's ID together with the window
                // geometry of the screen data, so GetScreenName uses that name instead of
                // recognizing one.
                if (screenId != string.Empty)
                {
                    screen.ScreenID = new Repository.ScreenID();
                    screen.ScreenID.Name = screenId;
                    screen.ScreenID.WindowRow = (short)screen.ScreenData.WinRow;
                    screen.ScreenID.WindowColumn = (short)screen.ScreenData.WinCol;
                    screen.ScreenID.WindowHeight = (short)screen.ScreenData.WinHeight;
                    screen.ScreenID.WindowWidth = (short)screen.ScreenData.WinWidth;
                }

                CreateGraphNodeFromScreen(screen);
            }, DispatcherPriority.Background);
        }

        private void ImportUsedField(XElement element)
        {
            int row = -1;
            if (element.Attribute("row") != null)
            {
                row = int.Parse(element.Attribute("row").Value);
            }
            int column = -1;
            if (element.Attribute("column") != null)
            {
                column = int.Parse(element.Attribute("column").Value);
            }
            string name = string.Empty;
            if (element.Attribute("name") != null)
            {
                name = element.Attribute("name").Value;
            }
            int id = -1;
            if (element.Attribute("id") != null)
            {
                id = int.Parse(element.Attribute("id").Value);
            }
            // The field may be named by name, by id, or by row and column; a line with none of
            // these throws.
            if (string.IsNullOrEmpty(name) && (row == -1 || column == -1) && id == -1)
            {
                throw new Exception("Missing row/column or name attribute");
            }
            // A used field with no current screen (before the first received screen, or after a
            // connect or disconnect) has no node to count it on and is skipped.
            if (CurrentGraphNode == null) return;
            // Lookup order is name, then id, then the row and column offset; a field found by none
            // of them is dropped without error.
            Field field = null;
            if (!string.IsNullOrEmpty(name))
            {
                field = LastReceivedScreen.FindFieldByName(name) as Field;
            }
            if (field == null && id != -1)
            {
                field = LastReceivedScreen.FindFieldById((uint)id);
            }
            if (field == null)
            {
                // The offset is row-major over the screen width: row 2, column 10 on an 80-column
                // screen gives 170.
                int psOffset = row * LastReceivedScreen.PsCols + column;
                field = LastReceivedScreen.FindFieldByOffset(psOffset);
            }
            if (field != null)
            {
                // NOTE: don't use element.Value for field name, that gets the contents of the element, not the attribute
                var usage = new FieldUsage
                {
                    Row = field.HostRow,
                    Column = field.HostColumn,
                    Name = field.Name,
                    ID = field.ID,
                    UsageCount = 1
                };
                CurrentGraphNode.AddFieldUsage(usage);
            }
        }

        private void ImportSentScreen(XElement element)
        {
            int cursorOffset = 0;
            if (element.Attribute("cursor") != null)
            {
                cursorOffset = int.Parse(element.Attribute("cursor").Value);
            }
            // Reset on every send, so a send without an aidkey attribute leaves no earlier key for
            // the next link.
            LastAidKey = string.Empty;
            if (element.Attribute("aidkey") != null)
            {
                LastAidKey = element.Attribute("aidkey").Value;
                Fields.FunctionKey key;
                // The aid key text is matched case-insensitively against FunctionKey names with a
                // "FunctionKey" prefix, e.g. "F3" gives FunctionKeyF3.
                if (LastReceivedScreen != null && Enum.TryParse("FunctionKey" + LastAidKey, true, out key))
                {
                    // Every function key on the screen whose output key equals the parsed key gets
                    // one usage; the FunctionKey value is cast to AidKey, so the match relies on
                    // the two enums' numeric values lining up.
                    foreach (var item in LastReceivedScreen.FunctionKeys)
                    {
                        if (item.OutputKey == (Fields.AidKey)key)
                        {
                            // NOTE: don't use element.Value for field name, that gets the contents of the element, not the attribute
                            var usage = new FieldUsage
                            {
                                Row = item.HostRow,
                                Column = item.HostColumn,
                                Name = item.Name,
                                ID = item.ID,
                                UsageCount = 1
                            };
                            // With no current node the usage is dropped.
                            CurrentGraphNode?.AddFieldUsage(usage);
                        }
                    }
                }
            }

            if (CurrentGraphNode != null)
            {
                // Elapsed time runs from the current screen's arrival to this send and is rounded
                // to whole seconds with a minimum of 1: 2.3 s gives 2 and 0.3 s gives 1;
                // Math.Round rounds halves to even, so 2.5 s gives 2.
                TimeSpan elapsedTime = TimeStamp.Subtract(LastReceivedScreenTimeStamp);
                int seconds = Math.Max(1, (int)Math.Round(elapsedTime.TotalSeconds));
                // Here the count argument is 0 and the seconds are passed, while
                // CreateGraphNodeFromScreen passes a count of 1 and no seconds, so visits and time
                // accumulate in separate calls.
                CurrentGraphNode.AddScreenUsage(new ScreenUsage(Group, 0, seconds));
            }
        }

        private void ImportNll(string line)
        {
            // Each remaining line names a saved screen file, resolved against the directory of the
            // .nll file the user chose, and added as if it had been received.
            if (string.IsNullOrEmpty(line)) return;
            if (line[0] == ' ') return;     // indicates a note/comment (prefixed by space)
            string path = Path.GetDirectoryName(FileName);
            NlFileName = Path.Combine(path, line.Trim());
            // These entries bring no sent or used events, so their nodes get visit counts and
            // links but no time.
            HostScreenData hostScreenData = HostScreenData.LoadFromFile(NlFileName);
            Application.Current.Dispatcher.Invoke(() =>
            {
                Screen screen = Graph.Solution.ScreenFactory.CreateScreen(hostScreenData, RecognitionFlags.GenerateFieldNames);
                CreateGraphNodeFromScreen(screen);
            }, DispatcherPriority.Background);
        }

        private void ImportPrestoLog(string fileName)
        {
            // The log itself is not parsed here: ConvertPrestoLog.exe, located through
            // AppPathResolver, turns it into a recording that is queued for the normal recording
            // path.
            string exeFileName = AppPathResolver.RelativeToAbsolute("ConvertPrestoLog.exe");
            if (!File.Exists(exeFileName))
            {
                MessageBox.Show("Program not found:\n" + exeFileName, UIStrings.Importing, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // GetTempFileName creates an empty .tmp file that the converter receives as its output
            // path; that .tmp extension later routes it to ImportRecording.
            var tempFileName = Path.GetTempFileName();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = exeFileName;
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.Arguments = string.Format("\"{0}\" \"{1}\"", fileName, tempFileName);
            using (Process process = Process.Start(startInfo))
            {
                // Blocks the worker until the converter exits; an exit code other than 0 counts as
                // failure and nothing is queued.
                process.WaitForExit();
                int exitCode = process.ExitCode;
                if (exitCode != 0)
                {
                    MessageBox.Show("Presto log conversion failed.", UIStrings.Importing, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    // The item keeps the log's name for display, and ImportWorker deletes the
                    // temporary file once it has been read.
                    FileQueue.Enqueue(new ImportQueueItem(fileName, tempFileName));
                }
            }
        }

        private void CreateGraphNodeFromScreen(Screen screen)
        {
            // Makes this screen the current one: its node is found or created by name, linked from
            // the previous node, given a visit, and announced through Imported.
            LastReceivedScreen = screen;
            // The arrival time is kept for the time on screen computed in ImportSentScreen.
            LastReceivedScreenTimeStamp = TimeStamp;
            string id = GetScreenName(screen);
            var node = Graph.FindNode(id);
            if (node == null)
            {
                node = new GraphNode(Graph, id);
                if (!string.IsNullOrEmpty(screen.Title))
                {
                    node.Text = screen.Title;
                }
                // A new node with no previous screen hangs off the root; otherwise the link
                // carries the last aid key and one usage for the group.
                if (CurrentGraphNode == null)
                {
                    Graph.Link(Graph.RootNode, node, LinkTypes.Forwards);
                }
                else
                {
                    var link = Graph.Link(CurrentGraphNode, node, LinkTypes.Forwards);
                    link.AddAidKey(LastAidKey);
                    var usage = new LinkUsage(Group, 1);
                    link.AddUsage(usage);
                }
            }
            else if (node != CurrentGraphNode && CurrentGraphNode != null)
            {
                // A known node reached from a different screen gets the link again with another
                // usage; a screen that follows itself adds no link, and a known node reached with
                // no current node gets no root link.
                var link = Graph.Link(CurrentGraphNode, node, LinkTypes.Forwards);
                link.AddAidKey(LastAidKey);
                var usage = new LinkUsage(Group, 1);
                link.AddUsage(usage);
            }
            // The node keeps the screen data of its most recent arrival.
            node.HostScreenData = screen.HostScreen.ScreenData;
            node.AddScreenUsage(new ScreenUsage(Group, 1, 0));
            // Later sent and used events are charged to this node until the next screen, connect
            // or disconnect.
            CurrentGraphNode = node;
            if (Imported != null)
            {
                Imported(node, new EventArgs());
            }
        }

        private string GetScreenName(Screen screen)
        {
            // The name is the node's identity, so two screens that produce the same name share one
            // node.
            if (null != screen.ScreenID)
            {
                return screen.ScreenID.Name;
            }
            // Otherwise the repository's screen ID rules are applied and the trimmed, non-empty
            // match texts are joined with single spaces, for example matches " MAIN " and "MENU"
            // give "MAIN MENU".
            screen.MarkScreenID(Graph.Solution.Repository);
            var screenId = new Repository.ScreenID();
            screen.ExtractScreenID(screenId);
            StringBuilder sb = new StringBuilder();
            foreach (IdString id in screenId.IdStrings)
            {
                string m = id.Match.Trim();
                if (!string.IsNullOrEmpty(m))
                {
                    if (sb.Length > 0) sb.Append(" ");
                    sb.Append(m);
                }
            }
            // If nothing matched ScreenID, generate a unique one
            if (sb.Length == 0)
            {
                sb.Append(Graph.GetUniqueNodeName());
            }
            return sb.ToString();
        }
    }
}
