/*
 * Base type that only holds a settable, overridable CIndexDatabase reference for repositories.
 */
using ixrinia.CIndex;

namespace ixrinia.Repository.CIndex
{
    public abstract class CIndexRepositoryBase
    {
        public virtual CIndexDatabase Database { get; set; }

        protected CIndexRepositoryBase() { }
    }
}
