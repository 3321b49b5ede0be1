/*
 * Holds one call-stack entry: the runnable name, the function name, a line and a position, all
 * fixed at construction. Depth is the only member that can be changed afterwards. ToString turns
 * the entry into a short text for display.
 */
namespace ixrinia.Runtime
{
    public class CallStackFrame
    {
        public string Runnable
        {
            get;
        }

        public string Function
        {
            get;
        }

        public uint Line
        {
            get;
        }

        public uint Position
        {
            get;
        }

        public int Depth
        {
            get;
            set;
        }

        public CallStackFrame(string runnable, string functionName, uint line, uint position, int depth)
        {
            Runnable = runnable;
            Function = functionName;
            Line = line;
            Position = position;
            Depth = depth;
        }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(Function))
            {
                return $"{Runnable} Line {Line}";
            }

            return $"{Runnable} Function {Function} Line {Line}";
        }
    }
}
