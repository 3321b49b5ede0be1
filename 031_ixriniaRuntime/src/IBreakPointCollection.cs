using System.Collections.Generic;
using System.Collections.Specialized;

namespace ixrinia.Runtime
{
	/// <summary>
	/// The breakpoints the user has set, on macro lines and script lines, observed by the editors
	/// that show them.
	/// </summary>
	public interface IBreakPointCollection : IList<BreakPoint>, INotifyCollectionChanged
	{
	}
}
