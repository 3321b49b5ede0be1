namespace ixrinia.Repository
{
	public interface IPairedDbItem : IDbItem {
		/// <summary>
		/// Name and Key return the same value.
		/// </summary>
		string Name { get; }			    // Alias for Key
		bool IsLocal { get; set; }		    // Modified locally but not saved on server
	}
}
