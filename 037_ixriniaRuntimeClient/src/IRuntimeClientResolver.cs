/*
 * Returns the runtime client that belongs to a given session.
 */
using ixrinia.ApplicationContext.Session;

namespace ixrinia.RuntimeClient
{
	public interface IRuntimeClientResolver
	{
		IRuntimeClient Resolve(ISession session);
	}
}
