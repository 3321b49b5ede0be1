/*
 * Lets a product feature register its commands with a command sink.
 */
using ixrinia.Utilities;

namespace ixrinia.RuntimeClient
{
	public interface IProductFeature
	{
		void RegisterCommands(CommandSink commandSink);
	}
}
