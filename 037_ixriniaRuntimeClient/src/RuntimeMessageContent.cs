/*
 * Holds a session name and a message as a read-only pair with value equality over both. ToString
 * puts them on separate lines.
 */
using System;

namespace ixrinia.RuntimeClient
{
    public class RuntimeMessageContent
    {
        public string SessionName{get;}
        public string Message { get; }

        public RuntimeMessageContent(string sessionName, string message)
        {
            this.SessionName = sessionName;
            this.Message = message;
        }

        public override string ToString()
        {
            return this.SessionName + "\r\n" + Message;
            
        }

        public override bool Equals(object obj)
        {
            RuntimeMessageContent other = obj as RuntimeMessageContent;
            
            // object.Equals tolerates null strings, so two null names still compare equal.
            return other != null && object.Equals(other.SessionName, this.SessionName) && object.Equals(other.Message, this.Message);
        }

        public override int GetHashCode()
        {
            // Equal instances hash alike, but XOR ignores order: swapping name and message gives
            // the same hash.
            return this.SessionName.GetHashCode() ^ this.Message.GetHashCode();
        }
    }
}
