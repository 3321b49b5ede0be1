/*
 * Base for every properties tab. It holds the host session given at construction and requires a
 * header and a visibility from each subclass.
 */
using System.Windows;

using ixrinia.Communications;

namespace ixrinia.RuntimeClient
{
	public abstract class PropertiesTabPageViewModelBase
	{
		protected IHostSession Session { get; }

		protected PropertiesTabPageViewModelBase(IHostSession session)
		{
			Session = session;
		}

		public abstract string Header { get; }

		public abstract Visibility Visibility { get; }
	}
}
