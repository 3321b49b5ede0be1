/*
 * Lets an item hold the table it was read from; CIndexRepositoryView sets it during
 * deserialization.
 */
namespace ixrinia.Repository.CIndex
{
    public interface ICIndexDbItem
    {
        DbTable DbTable { get; set; }
    }
}
