/*
 * Wraps TcpListener's BeginAcceptTcpClient/EndAcceptTcpClient pair in a task that completes with
 * the accepted client.
 */
using System.Threading.Tasks;
using System.Net.Sockets;

namespace ixrinia.Communications
{
	public static class TcpListenerAsyncExtensions
	{			

		public static Task<TcpClient> AcceptTcpClientAsync(this TcpListener tcpListener)
		{
			return Task<TcpClient>.Factory.FromAsync(tcpListener.BeginAcceptTcpClient, tcpListener.EndAcceptTcpClient, tcpListener);
		}

	}

}
