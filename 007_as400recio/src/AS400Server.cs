namespace as400recio
{
	/// <summary>
	/// One connection to a host service ("as-ddm"): it sends DDM data streams with request
	/// correlators and reads the replies off the socket. A reply read for another correlator is
	/// kept until that correlator is asked for. The server also remembers the exchange-attributes
	/// reply and whether commitment control was started for the connection.
	/// </summary>
	public class AS400Server : Object
	{
		private readonly CString serviceName_;
		private readonly Vector pendingReplies_ = new Vector(10, 10);
		private CTCSocket socket_;
		private AS400 system_;
		private DDMDataStream exchangeAttrReply_;
		private int correlationId_;
		private bool commitmentControlStarted_;

		public AS400Server(CString serviceName, CTCSocket socket)
		{
			serviceName_ = new CString(serviceName);
			socket_ = socket;
		}

		public override void Dispose()
		{
			forceDisconnect();
			base.Dispose();
		}

		public CString getServiceName()
		{
			return new CString(serviceName_);
		}

		public AS400 getSystem()
		{
			return system_;
		}

		public void setSystem(AS400 system)
		{
			system_ = system;
		}

		public bool connected()
		{
			return socket_ != null && socket_.isConnected();
		}

		/// <summary>
		/// A server that is still connected is reused as it is.
		/// </summary>
		public void connect()
		{
			if (!connected())
			{
				throw new SocketException(new CString("connection to ") + serviceName_ + " is closed");
			}
		}

		/// <summary>
		/// Takes a new socket; the replies and the exchange of the old connection are dropped.
		/// </summary>
		public void connect(CTCSocket socket)
		{
			forceDisconnect();
			socket_ = socket;
		}

		public void forceDisconnect()
		{
			socket_?.close();
			socket_ = null;
			pendingReplies_.removeAllElements();
			exchangeAttrReply_ = null;
			commitmentControlStarted_ = false;
		}

		/// <summary>
		/// The next request correlator, 1 to 32767.
		/// </summary>
		public int newCorrelationId()
		{
			if (correlationId_ > 32766)
			{
				correlationId_ = 0;
			}
			return ++correlationId_;
		}

		public void send(DDMDataStream request, int correlationId)
		{
			if (socket_ == null)
			{
				throw new SocketException(new CString("connection to ") + serviceName_ + " is closed");
			}
			request.setCorrelation(correlationId);
			if (Trace.isTraceOn() && Trace.isTraceDatastreamOn())
			{
				Trace.log(Trace.DATASTREAM, "Data stream sent:", request.data_);
			}
			socket_.send(request.data_, 0, request.getLength());
		}

		public DDMDataStream sendAndReceive(DDMDataStream request)
		{
			int correlationId = newCorrelationId();
			send(request, correlationId);
			return receive(correlationId);
		}

		public void sendExchangeAttrRequest(DDMDataStream request)
		{
			exchangeAttrReply_ = sendAndReceive(request);
		}

		public DDMDataStream getExchangeAttrReply()
		{
			return exchangeAttrReply_;
		}

		/// <summary>
		/// The next reply with correlationId: one kept from an earlier read, or the next ones off
		/// the socket.
		/// </summary>
		public DDMDataStream receive(int correlationId)
		{
			for (int i = 0; i < pendingReplies_.size(); i++)
			{
				var pending = (DDMDataStream)pendingReplies_.elementAt(i);
				if (pending.getCorrelation() == correlationId)
				{
					pendingReplies_.removeElementAt(i);
					return pending;
				}
			}
			while (true)
			{
				DDMDataStream reply = readDataStream();
				if (reply.getCorrelation() == correlationId)
				{
					return reply;
				}
				pendingReplies_.addElement(reply);
			}
		}

		public bool isCommitmentControlStarted()
		{
			return commitmentControlStarted_;
		}

		public void setCommitmentControlStarted(bool started)
		{
			commitmentControlStarted_ = started;
		}

		private DDMDataStream readDataStream()
		{
			var data = new CByteArray();
			data.SetSize(DDMDataStream.HEADER_LENGTH);
			readFully(data, 0, DDMDataStream.HEADER_LENGTH);
			int length = BinaryConverter.byteArrayToUnsignedShort(data, 0);
			if (length < DDMDataStream.HEADER_LENGTH || data[2] != 0xD0)
			{
				forceDisconnect();
				throw new InternalErrorException(InternalErrorException.DATA_STREAM_UNKNOWN, length);
			}
			data.SetSize(length);
			readFully(data, DDMDataStream.HEADER_LENGTH, length - DDMDataStream.HEADER_LENGTH);
			if (Trace.isTraceOn() && Trace.isTraceDatastreamOn())
			{
				Trace.log(Trace.DATASTREAM, "Data stream received:", data);
			}
			return new DDMDataStream(data);
		}

		private void readFully(CByteArray data, int offset, int length)
		{
			while (length > 0)
			{
				int count = socket_ == null ? -1 : socket_.receive(data, offset, length);
				if (count < 0)
				{
					forceDisconnect();
					throw new SocketException(new CString("connection to ") + serviceName_ + " was closed by the host");
				}
				offset += count;
				length -= count;
			}
		}
	}
}
