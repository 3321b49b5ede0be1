/*
 * Holds a username and password as an immutable value type. The properties turn a null field into
 * an empty string, while Equals and GetHashCode use the raw fields, so a null field and an empty
 * field read the same but do not compare equal.
 */
namespace ixrinia.Utilities // Alias to ixrinia.Utilities.
{
    public struct Credentials : System.IEquatable<Credentials>
    {
        readonly string m_Username;
        readonly string m_Password;

        public string Username
        {
            get { return (m_Username == null ? string.Empty : m_Username); }
        }

        public string Password
        {
            get { return (m_Password == null ? string.Empty : m_Password); }
        }

        public bool Complete
        {
            get { return !this.Incomplete; }
        }

        public bool Incomplete
        {
            // Either part being null, empty or whitespace makes the pair incomplete; for example
            // ("user", " ") is Incomplete and not Complete.
            get { return (string.IsNullOrWhiteSpace(this.Username) || string.IsNullOrWhiteSpace(this.Password)); }
        }

        public Credentials(string username, string password)
        {
            m_Username = username;
            m_Password = password;
        }

        public override bool Equals(object obj)
        {
            if (obj is Credentials)
            {
                Credentials other = (Credentials)obj;

                return this.Equals(other);
            }

            return false;
        }

        public bool Equals(Credentials other)
        {
            return (string.Equals(m_Username, other.m_Username)) && (string.Equals(m_Password, other.m_Password) );
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying the username hash by 397 before the XOR keeps swapped pairs such as
                // ("a","b") and ("b","a") from hashing alike; unchecked lets the product wrap
                // instead of throwing in a checked build.
                return ((m_Username != null ? m_Username.GetHashCode() : 0) * 397) ^ (m_Password != null ? m_Password.GetHashCode() : 0);
            }
        }
    }
}
