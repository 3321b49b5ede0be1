/*
 * Turns one log file into a recording by reading it twice through one StreamReader. FindLogData
 * scans for the start timestamp and ccsid, then rewinds. The constructor then reads forward, and
 * at each HTML marker ProcessScreenData consumes the following lines through a fixed chain of
 * markers to build one InsightScreen. Every line passes through GetLogLine, which keeps
 * m_endTimestamp at the last line read. ToString wraps the screens' XML between connected and
 * disconnected lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Insight_Import_Tool
{
    class InsightRecording
    {
        /// <summary>
        /// Stays open after construction and is closed only by the finalizer.
        /// </summary>
        private StreamReader m_logReader = null;
        private string m_ccsid = "";
        private string m_startTimestamp = "";
        private string m_endTimestamp = "";
        private List<InsightScreen> m_screens = new List<InsightScreen>();

        public InsightRecording(string logFile)
        {
            m_logReader = new StreamReader(logFile);

            FindLogData();

            string l;
            // ProcessScreenData reads from the same reader, so after it returns this loop resumes
            // past that screen's WriteToVT line.
            while((l = GetLogLine()) != null)
            {
                if(l.Contains("================ HTML ================"))
                {
                    ProcessScreenData();
                }
                // Stopping here means lines after EXIT Session never reach GetLogLine, so they
                // cannot move m_endTimestamp.
                if(l.Contains("EXIT Session"))
                {
                    break;
                }
            }
        }

        ~InsightRecording()
        {
            if (m_logReader != null)
            {
                m_logReader.Close();
                m_logReader.Dispose();
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Convert.ToDateTime throws FormatException if either captured timestamp does not
            // parse as a date; Program reports this as a save error.
            sb.AppendLine("[" + Convert.ToDateTime(m_startTimestamp).ToString("yyyy-MM-dd HH:mm:ss.fff") + "] <connected ccsid=\"" + m_ccsid+ "\"/>");
            foreach(InsightScreen screen in m_screens)
            {
                sb.AppendLine(screen.ToXml());
            }
            sb.AppendLine("[" + Convert.ToDateTime(m_endTimestamp).ToString("yyyy-MM-dd HH:mm:ss.fff") + "] <disconnected/>");

            return sb.ToString();
        }

        private void FindLogData()
        {
            string line;
            while ((line = GetLogLine()) != null)
            {
                // The start time is the text before the first space of the first line that has a
                // space after index 0.
                if (m_startTimestamp.Length == 0)
                {
                    if(line.IndexOf(" ") > 0)
                    {
                        m_startTimestamp = line.Substring(0, line.IndexOf(" "));
                    }
                }

                if (line.Contains("ccsid="))
                {
                    string pattern1 = @"ccsid=(\d+)";
                    Regex r = new Regex(pattern1, RegexOptions.IgnoreCase);

                    Match m = r.Match(line);
                    if (m.Success)
                    {
                        m_ccsid = m.Groups[1].Value;
                        // Stop at the first ccsid match; if none is found, the whole file is read
                        // and m_ccsid stays empty.
                        break;
                    }
                }
                
            }
            // The base stream is moved back and the text the reader has already buffered is
            // dropped, so the second pass starts at the first line.
            m_logReader.BaseStream.Seek(0, SeekOrigin.Begin);
            m_logReader.BaseStream.Position = 0;
            m_logReader.DiscardBufferedData();
        }

        /// <summary>
        /// Reads one screen in phases, each running to a marker: id lines until
        /// DebugPrintScreenBuffer, screen bytes until m_bAdminMode, a skip to BuildFieldInputTags,
        /// input fields until BuildDynamicPage, the first send line, and used fields until
        /// WriteToVT. If a marker is missing, its loop reads to the end of the file, later phases
        /// stay empty, and the screen is still added.
        /// </summary>
        private void ProcessScreenData()
        {
            InsightScreen screen = new InsightScreen(m_ccsid);

            string line;
            while ((line = GetLogLine()) != null)
            {
                if(line.Contains("m_nScrnSeqNbr"))
                {
                    screen.SetScreenIdFromLog(line);
                }

                if(line.Contains("DebugPrintScreenBuffer"))
                {
                    break;
                }
            }

            while((line = GetLogLine()) != null)
            {
                if(line.Contains("m_bAdminMode"))
                {
                    break;
                }

                // PageBuilder lines without Row carry one row of hex byte pairs each; the first of
                // them also sizes the screen.
                if(line.Contains("PageBuilder") && !line.Contains("Row"))
                {
                    screen.AddScreenDataFromLog(line);
                }
            }

            while ((line = GetLogLine()) != null)
            {
                if (line.Contains("BuildFieldInputTags"))
                {
                    break;
                }
            }

            while ((line = GetLogLine()) != null)
            {
                if (line.Contains("BuildDynamicPage"))
                {
                    break;
                }

                if(line.Contains("Visible Row") && line.Contains("Visible Col") && line.Contains("Len"))
                {
                    screen.AddInputFromLog(line);
                }

            }

            while ((line = GetLogLine()) != null)
            {
                if(line.Contains("Row") && line.Contains("Col") && line.Contains("Aid"))
                {
                    screen.AddSendFromLog(line);
                    break;
                }
            }

            while ((line = GetLogLine()) != null)
            {
                if (line.Contains("WriteToVT"))
                {
                    break;
                }

                // Every line before WriteToVT is passed on; lines not matching the field pattern
                // are ignored there.
                screen.AddChangedFieldFromLog(line);
            }

            m_screens.Add(screen);
        }
        
        /// <summary>
        /// Reads a line and also tracks the end timestamp.
        /// </summary>
        private string GetLogLine()
        {
            string s = m_logReader.ReadLine();
            if (s != null)
            {
                if(s.Length > 0)
                {
                    if(s.Contains(" "))
                    {
                        m_endTimestamp = s.Substring(0, s.IndexOf(" "));
                    }
                }
            }
            return s;
        }
    }
}
