/*
 * Attribute that attaches one read-only comment string to a property; it may appear once per
 * property and is inherited.
 */
using System;

namespace ixrinia.Utilities
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple=false, Inherited=true)]
    public class DeveloperComment:Attribute
    {
        private string m_Comment;

        public DeveloperComment(string comment)
        {
            m_Comment = comment;
        }

        public string Comment
        {
            get
            {
                return m_Comment;
            }
        }
    }
}
