/*
 * A CefSharp response filter that passes a response body through unchanged and writes a block of
 * script elements right after the opening "<head>" or "<body>" tag. The tag is matched one byte at
 * a time, ignoring case. m_Offset carries a partial match from one Filter call to the next. Bytes
 * that don't fit in the output buffer CEF supplies go to m_Overflow, and the next call writes them
 * first. Filter reports NeedMoreData while overflow or a partial match remains, so CEF keeps
 * calling it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mime;
using System.Text;
using CefSharp;

namespace ixrinia.SmartFrame
{
    public class JavascriptInjectionFilter : IResponseFilter
    {
        public enum Locations
        {
            Head,
            Body
        }

        /// <summary>
        /// Built once; the offset resets after each match, so every occurrence of the tag gets its
        /// own copy of the scripts.
        /// </summary>
        private readonly string m_Injection;
        private readonly string m_Location;
        /// <summary>
        /// Count of tag characters matched so far; after reading "&lt;he" against "&lt;head&gt;" it
        /// is 3.
        /// </summary>
        private int m_Offset;
        /// <summary>
        /// Bytes owed to the output that did not fit in an earlier buffer, in output order.
        /// </summary>
        private readonly List<byte> m_Overflow = new List<byte>();

        public JavascriptInjectionFilter(IEnumerable<string> scriptBlocks, Locations location = Locations.Head)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string s in scriptBlocks)
            {
                // Each block is wrapped in its own script element, one element per line.
                sb.AppendLine("<script type=\"text/javascript\">" + s + "</script>");
            }
            m_Injection = sb.ToString();

            // Any enum value other than Body falls back to "<head>".
            m_Location = location switch
            {
                Locations.Head => "<head>",
                Locations.Body => "<body>",
                _ => "<head>"
            };
        }

        public void Dispose()
        {
        }

        public FilterStatus Filter(Stream dataIn, out long dataInRead, Stream dataOut, out long dataOutWritten)
        {
            // The whole input is consumed on every call; what can't be written goes to overflow
            // instead of staying unread.
            dataInRead = dataIn?.Length ?? 0;
            dataOutWritten = 0;

            // Empty Overflow
            if (m_Overflow.Count > 0)
            {
                // Queued bytes are written before any new input, which keeps the output in order;
                // if they don't all fit, new bytes are queued behind them.
                int emptySize = (int)Math.Min(m_Overflow.Count, dataOut.Length);
                dataOut.Write(m_Overflow.ToArray(), 0, emptySize);
                dataOutWritten += emptySize;

                if (emptySize < m_Overflow.Count)
                {
                    m_Overflow.RemoveRange(0, emptySize);
                }
                else
                {
                    m_Overflow.Clear();
                }
            }

            for (int i = 0; i < dataInRead; i++)
            {
                byte data = (byte)dataIn.ReadByte();
                // Each byte is converted to a char separately, so tag bytes match only as single
                // ASCII bytes.
                char cdata = Convert.ToChar(data);

                long available = dataOut.Length - dataOutWritten;
                if (available > 0)
                {
                    dataOut.WriteByte(data);
                    dataOutWritten++;
                }
                else
                {
                    m_Overflow.Add(data);
                }

                // Only the exact text "<head>" or "<body>" matches; a tag with attributes, such as
                // "<body class=x>", does not.
                if (char.ToLower(cdata) == m_Location[m_Offset])
                {
                    m_Offset++;
                    //Add Injection
                    if (m_Offset >= m_Location.Length)
                    {
                        m_Offset = 0;

                        // Limited to the free output space; e.g. a 300-byte injection with 100
                        // bytes free writes 100 now and queues 200.
                        var js = Encoding.UTF8.GetBytes(m_Injection);
                        available = Math.Min(js.Length, dataOut.Length - dataOutWritten);
                        if (available > 0)
                        {
                            dataOut.Write(js, 0, (int)available);
                            dataOutWritten += available;
                        }

                        if (available < js.Length)
                        {
                            // The rest of the script is queued after any response bytes already
                            // waiting.
                            m_Overflow.AddRange(new ArraySegment<byte>(js, (int)available, js.Length - (int)available));
                        }
                    }
                }
                else
                {
                    // A partial match left open at the end of a chunk keeps the filter asking for
                    // more data.
                    m_Offset = 0;
                }
            }

            // Returns NeedMoreData until overflow is emptied
            return m_Overflow.Count > 0 || m_Offset > 0 ? FilterStatus.NeedMoreData : FilterStatus.Done;
        }

        public bool InitFilter()
        {
            // Returning true makes CEF use the filter for this response.
            return true;
        }
    }
}
