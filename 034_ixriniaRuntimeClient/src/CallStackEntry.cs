/*
 * Immutable record of one call-stack frame. The constructor sets every field once and the getters
 * only read them back. ToString renders the frame for display and names the function only when one
 * is known.
 */
using System;

namespace ixrinia.RuntimeClient
{
    public class CallStackEntry
    {
        public String Runnable
        {
            get { return this.m_Runnable; }
        }
        public String Function
        {
            get { return this.m_FunctionName; }
        }
        public UInt32 CurLine
        {
            get { return this.m_CurLine; }
        }
        public UInt32 CurPos
        {
            get { return this.m_CurPos; }
        }
        public int Depth
        {
            get { return this.m_Depth; }
        }

        public CallStackEntry(String runnable, String functionName, UInt32 curLine, UInt32 curPos, int depth)
        {
            this.m_Runnable = runnable;
            this.m_FunctionName = functionName;
            this.m_CurLine = curLine;
            this.m_CurPos = curPos;
            this.m_Depth = depth;
        }

        public override String ToString()
        {
            if (String.IsNullOrEmpty(this.m_FunctionName))
                return String.Format("{0} Line {1}", this.m_Runnable, this.m_CurLine);
            else
                return String.Format("{0} Function {1} Line {2}", this.m_Runnable, this.m_FunctionName, this.m_CurLine);
        }

        private String m_Runnable;
        private String m_FunctionName;
        private UInt32 m_CurLine;
        private UInt32 m_CurPos;
        private int m_Depth;
    }

}
