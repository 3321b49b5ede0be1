/*
 * Holds the row, column and log time of one used field; InsightScreen stores them zero-based.
 */
using System;

namespace Insight_Import_Tool
{
    class InsightField
    {
        public int m_row;
        public int m_col;
        public DateTime m_date;

        public InsightField(int row, int col, DateTime date)
        {
            m_row = row;
            m_col = col;
            m_date = date;
        }
    }
}
