using System.Threading;
using ixrinia.Communications;
using ixrinia.Utilities;

namespace as400recio
{
	/// <summary>
	/// Blocking socket calls over the connected ITcpClient that TcpRpc made. receive returns the
	/// count read, or -1 when the host has closed the connection.
	/// </summary>
	public class CTCSocket : Object
	{
		private ITcpClient m_Client;

		public CTCSocket(ITcpClient client)
		{
			m_Client = client;
		}

		public bool isConnected()
		{
			return m_Client?.Connected ?? false;
		}

		public int send(CByteArray data, int offset = 0, int length = -1)
		{
			if (length < 0)
			{
				length = data.GetSize() - offset;
			}
			ITcpClient client = m_Client ?? throw new SocketException(new CString("socket is closed"));
			NullDispatcher.Instance.Run(() => client.SendAsync(data.GetData(), offset, length, CancellationToken.None), CancellationToken.None);
			return length;
		}

		public int receive(CByteArray data, int offset = 0, int length = 0)
		{
			ITcpClient client = m_Client ?? throw new SocketException(new CString("socket is closed"));
			int count = NullDispatcher.Instance.Run(() => client.ReceiveAsync(data.GetData(), offset, length, CancellationToken.None), CancellationToken.None);
			return count > 0 ? count : -1;
		}

		public void close()
		{
			m_Client?.Close();
			m_Client = null;
		}
	}
}
