/*
 * Builds one screen from the log lines InsightRecording feeds it: screen id, rows of hex bytes,
 * input fields, the send line and used fields. The byte rows fill m_characters in reading order,
 * with m_offset and the stored attribute m_attribute carried from one call to the next. Input
 * lines then unprotect cells and set the cursors. ToXml writes one hex code per cell, then the
 * used and sent lines.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Insight_Import_Tool
{
    class InsightScreen
    {
        private int m_rows;
        private int m_cols;
        private string m_ccsid = "";
        private InsightCharacter[] m_characters;
        private int m_sentCursor;
        private int m_homeCursor;
        private int m_initialCursor;
        private DateTime m_recvDate;
        private DateTime m_sentDate;
        /// <summary>
        /// Attribute of the last opening attribute byte, or zero outside a run; it is kept across
        /// calls so a run can span rows.
        /// </summary>
        private UInt16 m_attribute;
        private int m_offset;
        private List<InsightField> m_fields = new List<InsightField>();
        private string m_sentAid = "";
        private string m_screenId = "";

        public InsightScreen(string ccsid)
        {
            m_ccsid = ccsid;
        }

        /// <summary>
        /// The first call records the receive time and sizes the grid from its own byte count: 160
        /// hex characters are 80 pairs, giving 80 columns, 24 rows and 1920 cells. Later rows
        /// continue at m_offset; more pairs than cells throw IndexOutOfRangeException.
        /// </summary>
        public void AddScreenDataFromLog(string line)
        {
            string characters = line.Substring(line.IndexOf("] ") + 2);
            string wallTime = line.Substring(0, line.IndexOf(" "));

            if (m_characters == null)
            {
                m_recvDate = Convert.ToDateTime(wallTime);
                InitializeScreen(characters.Length / 2);
            }

            for (int i = 0; i < characters.Length; i+=2)
            {
                byte currentByte = Convert.ToByte(characters.Substring(i, 2), 16);

                // Edit the attribute before assigning the new char.
                m_characters[m_offset].m_attribute = InsightConstants.GetAttribute(currentByte, m_attribute);

                // Attribute bytes alternate between opening and closing a run. Example from
                // outside a run: 0x28 stores 0x0064, a following text byte gets 0x0064, and a
                // closing 0x20 gets 0x0062 | PS_ATTRIBUTE = 0x0072 and clears the stored value.
                if (Util.IsAttributeByte(currentByte))
                {
                    if(m_attribute != 0)
                    {
                        // Terminating attribute, so clear the stored one.
                        m_attribute = 0;
                    }
                    else
                    {
                        // Starting attribute - store this for carrying forward until we see 
                        // the next attribute byte.
                        m_attribute = m_characters[m_offset].m_attribute;
                    }

                    // Store the actual data.
                    m_characters[m_offset].m_character = currentByte;
                    // PS_ATTRIBUTE is added after the copy into m_attribute, so the stored run
                    // attribute never carries it.
                    m_characters[m_offset].m_attribute |= InsightConstants.PS_ATTRIBUTE;
                }
                else
                {
                    // Storing the actual data.
                    m_characters[m_offset].m_character = currentByte;
                    
                    // Outside a run the cell keeps GetAttribute's green default and is marked
                    // PS_NODATA, e.g. 0x8062.
                    if (m_attribute == 0)
                    {
                        // Not in a stored attribute, so make sure PS_NODATA is set.
                        m_characters[m_offset].m_attribute |= InsightConstants.PS_NODATA;
                    }
                    else
                    {
                        // In a stored attribute, so assign it.
                        m_characters[m_offset].m_attribute |= m_attribute;
                    }
                }

                ++m_offset;
            }
        }

        /// <summary>
        /// Widths up to 80 get 24 rows and wider ones get 27, so 132 columns give 3564 cells.
        /// </summary>
        private void InitializeScreen(int cols)
        {
            m_cols = cols;
            m_rows = 24;

            if (m_cols > 80)
            {
                m_rows = 27;
            }

            m_characters = Util.InitializeArray<InsightCharacter>(m_rows * m_cols);
        }

        /// <summary>
        /// The last line that matches the pattern wins; key 5 and sequence 12 give "5_12". Without
        /// a match m_screenId stays empty and ToXml omits it.
        /// </summary>
        public void SetScreenIdFromLog(string line)
        {
            string pattern1 = @"m_nKey: (\d+) m_nScrnSeqNbr: (\d+)";
            Regex r = new Regex(pattern1, RegexOptions.IgnoreCase);

            Match m = r.Match(line);
            if (m.Success)
            {
                string nKey = m.Groups[1].Value;
                string nScreenSeqNum = m.Groups[2].Value;

                // We don't really know how Insight uses the seq number, but this works for us.
                m_screenId = nKey + "_" + nScreenSeqNum;
            }
        }
        
        /// <summary>
        /// Row and column in the log count from 1. For 80 columns, row 3, col 10, len 5: offset 160
        /// + 10 - 2 = 168, and the inclusive loop changes 6 cells, 168 to 173. This needs screen
        /// data first, since m_characters is null until then.
        /// </summary>
        public void AddInputFromLog(string line)
        {
            string pattern1 = @"Visible Row: (\d+) Visible Col: (\d+) Len: (\d+)";
            Regex r = new Regex(pattern1, RegexOptions.IgnoreCase);
            
            Match m = r.Match(line);
            if (m.Success)
            {
                int row = Int32.Parse(m.Groups[1].Value);
                int col = Int32.Parse(m.Groups[2].Value);
                int len = Int32.Parse(m.Groups[3].Value);

                // I have no idea why 2 is subtracted, but it results in the best result.
                int offset = (m_cols * (row - 1)) + col - 2;

                for(int i = 0 ; i <= len; i++)
                {
                    m_characters[offset+i].m_attribute &= (UInt16)~InsightConstants.PS_PROTECTED;
                    m_characters[offset + i].m_attribute |= InsightConstants.PS_NULLBYTE;
                }

                // Each input line overwrites both cursors, so the last input field listed sets
                // them.
                m_homeCursor = offset;
                m_initialCursor = offset;
            }
        }

        /// <summary>
        /// The cursor here uses col - 1, one more than AddInputFromLog's offset for the same
        /// position: row 3, col 10 on 80 columns gives 169.
        /// </summary>
        public void AddSendFromLog(string line)
        {
            // Gets time portion of line.
            string dt = line.Substring(0, line.IndexOf(" "));
            
            string pattern1 = @"Row: (\d+) Col: (\d+) Aid: (\S+)";
            Regex r = new Regex(pattern1, RegexOptions.IgnoreCase);
            
            Match m = r.Match(line);
            if (m.Success)
            {
                m_sentDate = Convert.ToDateTime(dt);
                int row = Int32.Parse(m.Groups[1].Value);
                int col = Int32.Parse(m.Groups[2].Value);
                string aid = m.Groups[3].Value;

                m_sentCursor = (m_cols * (row - 1)) + col - 1;
                m_sentAid = InsightConstants.GetAidName(aid);
            }
        }

        /// <summary>
        /// Lines without a space are skipped; each match appends one field with zero-based row and
        /// column and its log time, duplicates included.
        /// </summary>
        public void AddChangedFieldFromLog(string line)
        {
            int firstSpace = line.IndexOf(" ");
            if(firstSpace < 0)
            {
                return;
            }

            string dt = line.Substring(0, firstSpace);
            string pattern1 = @"Field constant added Row: (\d+) Col: (\d+)";
            Regex r = new Regex(pattern1, RegexOptions.IgnoreCase);

            Match m = r.Match(line);
            if (m.Success)
            {
                DateTime date = Convert.ToDateTime(dt);
                int row = Int32.Parse(m.Groups[1].Value) - 1;
                int col = Int32.Parse(m.Groups[2].Value) - 1;

                InsightField f = new InsightField(row, col, date);
                m_fields.Add(f);
            }
        }
        
        /// <summary>
        /// Concatenates every cell's eight-digit code in row-major order with no separator, so 1920
        /// cells give 15360 characters.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < m_characters.Length; i++)
            {
                sb.Append(m_characters[i]);
            }

            return sb.ToString();
        }
        
        /// <summary>
        /// The received element carries the grid size, the ccsid and the cursors, which stay 0 when
        /// no input line was seen; each used field and the send follow on their own lines.
        /// </summary>
        public string ToXml()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[").Append(m_recvDate.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append("] ");
            sb.Append("<received");
            sb.Append(" rows=\"" + m_rows + "\"");
            sb.Append(" columns=\"" + m_cols + "\"");
            sb.Append(" ccsid=\"" + m_ccsid + "\"");
            sb.Append(" cursor=\"" + m_initialCursor + "\"");
            sb.Append(" homeCursor=\"" + m_homeCursor + "\"");
            if(m_screenId != String.Empty)
            {
                sb.Append(" screenId=\"" + m_screenId + "\"");
            }
            sb.Append(">");
            sb.Append(ToString());
            sb.Append("</received>");

            for (int i = 0; i < m_fields.Count; i++)
            {
                sb.AppendLine("");
                sb.Append("[").Append(m_fields[i].m_date.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append("] ");
                sb.Append("<used row=\"" + m_fields[i].m_row + "\" column=\"" + m_fields[i].m_col + "\"/>");
            }

            if (m_sentAid.Length > 0)
            {
                sb.AppendLine("");
                sb.Append("[").Append(m_sentDate.ToString("yyyy-MM-dd HH:mm:ss.fff")).Append("] ");
                sb.Append("<sent cursor=\"" + m_sentCursor + "\" aidkey=\"" + m_sentAid + "\"/>");
            }


            return sb.ToString();
        }

    }
}
