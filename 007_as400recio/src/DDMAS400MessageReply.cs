namespace as400recio
{
	/// <summary>
	/// A host message reply (S38MSGRM). Its parameters describe one or more messages: each
	/// S38MID (7-character message id) starts a message, and the S38MTYPE (1-byte type), SVRCOD
	/// (severity), S38MTEXT (text), S38MDATA (substitution data) and S38MFILE (message file name,
	/// then library, 10 characters each) after it belong to that message.
	/// </summary>
	public class DDMAS400MessageReply : Object
	{
		private readonly CArray<AS400Message> messages_ = new CArray<AS400Message>();

		public DDMAS400MessageReply(AS400 system, CByteArray data)
		{
			var stream = new DDMDataStream(data);
			Converter converter = Converter.getConverter(system.getCcsid());
			int end = System.Math.Min(DDMDataStream.HEADER_LENGTH + stream.get16bit(DDMDataStream.HEADER_LENGTH), data.GetSize());
			AS400Message message = null;
			for (int offset = DDMDataStream.HEADER_LENGTH + 4; offset + 4 <= end;)
			{
				int length = stream.get16bit(offset);
				if (length < 4 || offset + length > end)
				{
					break;
				}
				int codePoint = stream.get16bit(offset + 2);
				int dataOffset = offset + 4;
				int dataLength = length - 4;
				if (codePoint == DDMTerm.S38MID)
				{
					message = new AS400Message();
					message.setID(new CString(converter.byteArrayToString(data, dataOffset, dataLength, true)).Trim());
					messages_.Add(message);
				}
				else if (message != null)
				{
					switch (codePoint)
					{
						case DDMTerm.S38MTYPE:
							message.setType(data[dataOffset]);
							break;
						case DDMTerm.SVRCOD:
							message.setSeverity(stream.get16bit(dataOffset));
							break;
						case DDMTerm.S38MTEXT:
							message.setText(new CString(converter.byteArrayToString(data, dataOffset, dataLength, true)).TrimRight());
							break;
						case DDMTerm.S38MDATA:
							var substitution = new CArray<byte>();
							substitution.SetSize(dataLength);
							System.Array.Copy(data.GetData(), dataOffset, substitution.GetData(), 0, dataLength);
							message.setSubstitutionData(substitution);
							break;
						case DDMTerm.S38MFILE:
							CString file = new CString(converter.byteArrayToString(data, dataOffset, dataLength, true));
							message.setFileName(file.Left(10).Trim());
							message.setLibraryName(file.GetLength() > 10 ? file.Substring(10) : new CString());
							break;
					}
				}
				offset += length;
			}
			if (messages_.GetSize() == 0)
			{
				throw new InternalErrorException(InternalErrorException.DATA_STREAM_UNKNOWN, stream.getCodePoint());
			}
		}

		public AS400Message getAS400Message()
		{
			return messages_[0];
		}

		public CArray<AS400Message> getAS400MessageList()
		{
			return messages_;
		}
	}
}
