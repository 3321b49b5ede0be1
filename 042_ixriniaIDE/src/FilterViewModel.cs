using ixrinia.Repository;
using ixrinia.RuntimeClient;

namespace ixrinia.IDE
{
	/// <summary>
	/// Wraps one recognition filter of the filter rules.
	/// </summary>
	public class FilterViewModel : DbItemViewModel<Filter>
	{
		public Filter Filter { get; private set; }

		public FilterViewModel(Filter filter) : base(filter)
		{
			Filter = filter;
		}
	}
}
