using System;

namespace as400recio
{
	/// <summary>
	/// A DDM request (RQSDSS) and the builders of the requests this library sends. After the
	/// 6-byte header each request holds its command (length, code point) and the command's
	/// parameters, each again length, code point and data. The record-level commands are the
	/// System/38 extensions (S38xxx in DDMTerm): they name the open file by its 8-byte declared
	/// name (DCLNAM) and take an option list (S38OPTL: get type, share option, data option,
	/// operation) and a control list (S38CTLL: entries of id, 2-byte length and data, ended by
	/// 0xFF).
	/// </summary>
	public class DDMRequestDataStream : DDMDataStream
	{
		/// <summary>Control list entry ids.</summary>
		public const int CTL_RECORD_FORMAT = 0x01;
		public const int CTL_RECORD_NUMBER = 0x02;
		public const int CTL_KEY = 0x07;
		public const int CTL_RECORD_COUNT = 0x10;
		public const int CTL_END = 0xFF;

		/// <summary>S38OPTL operation codes.</summary>
		public const int OPER_GET = 0x01;
		public const int OPER_GETD = 0x02;
		public const int OPER_GETK = 0x03;
		public const int OPER_GETM = 0x04;
		public const int OPER_UPDATE = 0x07;

		private const int DCLNAM_LENGTH = 8;

		public DDMRequestDataStream(int size) : base(size, TYPE_REQUEST)
		{
		}

		/// <summary>
		/// EXCSAT: the external name and the list of managers with the levels asked for. A
		/// "V4R2" level asks for the security manager level that uses ACCSEC and SECCHK.
		/// </summary>
		public static DDMRequestDataStream getRequestEXCSAT(CString level, AS400 system)
		{
			int[] managers =
			{
				DDMTerm.AGENT, 3, DDMTerm.ALTINDF, 3, DDMTerm.CMBACCAM, 3, DDMTerm.CMBKEYAM, 3,
				DDMTerm.CMBRNBAM, 3, DDMTerm.CMNTCPIP, 5, DDMTerm.DICTIONARY, 1, DDMTerm.DIRECTORY, 3,
				DDMTerm.DIRFIL, 3, DDMTerm.DRCAM, 3, DDMTerm.KEYFIL, 3, DDMTerm.LCKMGR, 3,
				DDMTerm.RELKEYAM, 3, DDMTerm.RELRNBAM, 3, DDMTerm.SECMGR, level.Equals("V4R2") ? 5 : 1,
				DDMTerm.SEQFIL, 3, DDMTerm.SUPERVISOR, 3, DDMTerm.SYSCMDMGR, 4
			};
			byte[] name = Converter.getConverter(system.getCcsid()).stringToByteArray("AS400RECIO");
			int size = HEADER_LENGTH + 4 + 4 + name.Length + 4 + managers.Length * 2;
			var request = new DDMRequestDataStream(size);
			request.set16bit(size - HEADER_LENGTH, 6);
			request.set16bit(DDMTerm.EXCSAT, 8);
			request.set16bit(4 + name.Length, 10);
			request.set16bit(0x115E, 12); // EXTNAM
			Array.Copy(name, 0, request.data_.GetData(), 14, name.Length);
			int offset = 14 + name.Length;
			request.set16bit(4 + managers.Length * 2, offset);
			request.set16bit(DDMTerm.MGRLVLLS, offset + 2);
			for (int i = 0; i < managers.Length; i++)
			{
				request.set16bit(managers[i], offset + 4 + i * 2);
			}
			return request;
		}

		/// <summary>
		/// ACCSEC asking for the user id and password security mechanism (SECMEC 3).
		/// </summary>
		public static DDMRequestDataStream getRequestACCSEC()
		{
			var request = new DDMRequestDataStream(16);
			request.set16bit(10, 6);
			request.set16bit(DDMTerm.ACCSEC, 8);
			request.set16bit(6, 10);
			request.set16bit(DDMTerm.SECMEC, 12);
			request.set16bit(3, 14);
			return request;
		}

		/// <summary>
		/// S38CMD: a CL command run in the server job, as S38CMDST in the host CCSID.
		/// </summary>
		public static DDMRequestDataStream getRequestS38CMD(CString command, AS400 system)
		{
			byte[] text = Converter.getConverter(system.getCcsid()).stringToByteArray(command.c_str());
			var request = new DDMRequestDataStream(14 + text.Length);
			request.set16bit(8 + text.Length, 6);
			request.set16bit(DDMTerm.S38CMD, 8);
			request.set16bit(4 + text.Length, 10);
			request.set16bit(DDMTerm.S38CMDST, 12);
			Array.Copy(text, 0, request.data_.GetData(), 14, text.Length);
			return request;
		}

		/// <summary>
		/// S38OPEN: the declared name and the user file control block.
		/// </summary>
		public static DDMRequestDataStream getRequestS38OPEN(CByteArray ufcb, CByteArray dclName)
		{
			var request = newFileRequest(DDMTerm.S38OPEN, dclName, 4 + ufcb.GetSize());
			request.set16bit(4 + ufcb.GetSize(), 22);
			request.set16bit(DDMTerm.S38UFCB, 24);
			_System.arraycopy(ufcb, 0, request.data_, 26, ufcb.GetSize());
			return request;
		}

		/// <summary>
		/// S38CLOSE with close type 0x02 (permanent close).
		/// </summary>
		public static DDMRequestDataStream getRequestS38CLOSE(CByteArray dclName)
		{
			var request = newFileRequest(DDMTerm.S38CLOSE, dclName, 5);
			request.set16bit(5, 22);
			request.set16bit(DDMTerm.S38CLOST, 24);
			request.data_[26] = 0x02;
			return request;
		}

		public static DDMRequestDataStream getRequestS38DEL(CByteArray dclName)
		{
			return newFileRequest(DDMTerm.S38DEL, dclName, 0);
		}

		/// <summary>
		/// S38FEOD (force end of data) puts the cursor after the last record.
		/// </summary>
		public static DDMRequestDataStream getRequestS38FEOD(CByteArray dclName)
		{
			return newFileRequest(DDMTerm.S38FEOD, dclName, 0);
		}

		/// <summary>
		/// S38PUTM; the records follow in a chained S38BUF object.
		/// </summary>
		public static DDMRequestDataStream getRequestS38PUTM(CByteArray dclName)
		{
			return newFileRequest(DDMTerm.S38PUTM, dclName, 0);
		}

		/// <summary>
		/// S38UPDAT of the record under the cursor; the record follows in a chained S38BUF object.
		/// </summary>
		public static DDMRequestDataStream getRequestS38UPDAT(CByteArray dclName, int type, int share, int data)
		{
			return newOptionRequest(DDMTerm.S38UPDAT, dclName, type, share, data, OPER_UPDATE, 0);
		}

		/// <summary>
		/// S38GET: one record by position (first, last, next, previous, same).
		/// </summary>
		public static DDMRequestDataStream getRequestS38GET(CByteArray dclName, int type, int share, int data)
		{
			return newOptionRequest(DDMTerm.S38GET, dclName, type, share, data, OPER_GET, 0);
		}

		/// <summary>
		/// S38GETM: up to count records by position, in the direction of type.
		/// </summary>
		public static DDMRequestDataStream getRequestS38GETM(CByteArray dclName, int type, int share, int data, int count)
		{
			var request = newOptionRequest(DDMTerm.S38GETM, dclName, type, share, data, OPER_GETM, 4 + 3 + 2 + 1);
			int offset = 30;
			request.set16bit(4 + 3 + 2 + 1, offset);
			request.set16bit(DDMTerm.S38CTLL, offset + 2);
			request.data_[offset + 4] = CTL_RECORD_COUNT;
			request.set16bit(2, offset + 5);
			request.set16bit(count, offset + 7);
			request.data_[offset + 9] = CTL_END;
			return request;
		}

		/// <summary>
		/// S38GETD: the record with relative record number recordNumber.
		/// </summary>
		public static DDMRequestDataStream getRequestS38GETD(CByteArray dclName, RecordFormat recordFormat, int type, int share, int data, int recordNumber, AS400 system)
		{
			var request = newOptionRequest(DDMTerm.S38GETD, dclName, type, share, data, OPER_GETD, 4 + 3 + 4 + 1);
			int offset = 30;
			request.set16bit(4 + 3 + 4 + 1, offset);
			request.set16bit(DDMTerm.S38CTLL, offset + 2);
			request.data_[offset + 4] = CTL_RECORD_NUMBER;
			request.set16bit(4, offset + 5);
			request.set32bit(recordNumber, offset + 7);
			request.data_[offset + 11] = CTL_END;
			return request;
		}

		/// <summary>
		/// S38GETK: a record by key. The control list names the record format and carries the key:
		/// the number of key fields given, then each key value in the host form of its key field
		/// (a variable-length field with its 2-byte length first).
		/// </summary>
		public static DDMRequestDataStream getRequestS38GETK(CByteArray dclName, RecordFormat recordFormat, int type, int share, int data, CArray<CObject> key, AS400 system)
		{
			var keyBytes = new CByteArray();
			keyBytes.SetSize(2);
			BinaryConverter.unsignedShortToByteArray(key.GetSize(), keyBytes, 0);
			for (int i = 0; i < key.GetSize(); i++)
			{
				FieldDescription field = recordFormat.getKeyFieldDescription(i);
				AS400DataType dataType = field.getDataType();
				int offset = keyBytes.GetSize();
				if (field is VariableLengthFieldDescription variable && variable.isVariableLength())
				{
					keyBytes.SetSize(offset + 2 + dataType.getByteLength());
					int length = key[i] is CByteArray bytes ? bytes.GetSize() : (key[i] as CString)?.GetLength() ?? 0;
					BinaryConverter.unsignedShortToByteArray(Math.Min(length, dataType.getByteLength()), keyBytes, offset);
					offset += 2;
				}
				else
				{
					keyBytes.SetSize(offset + dataType.getByteLength());
				}
				dataType.toBytes(key[i], keyBytes, offset);
			}

			byte[] formatName = Converter.getConverter(system.getCcsid()).stringToByteArray(recordFormat.getName().c_str().PadRight(10).Substring(0, 10));
			int controlLength = 4 + 3 + 10 + 3 + keyBytes.GetSize() + 1;
			var request = newOptionRequest(DDMTerm.S38GETK, dclName, type, share, data, OPER_GETK, controlLength);
			int position = 30;
			request.set16bit(controlLength, position);
			request.set16bit(DDMTerm.S38CTLL, position + 2);
			request.data_[position + 4] = CTL_RECORD_FORMAT;
			request.set16bit(10, position + 5);
			Array.Copy(formatName, 0, request.data_.GetData(), position + 7, 10);
			request.data_[position + 17] = CTL_KEY;
			request.set16bit(keyBytes.GetSize(), position + 18);
			_System.arraycopy(keyBytes, 0, request.data_, position + 20, keyBytes.GetSize());
			request.data_[position + 20 + keyBytes.GetSize()] = CTL_END;
			return request;
		}

		/// <summary>
		/// The S38BUF object (OBJDSS) that carries record data after S38PUTM or S38UPDAT.
		/// </summary>
		public static DDMDataStream getObjectS38BUF(CByteArray records)
		{
			int size = HEADER_LENGTH + 4 + records.GetSize();
			var buffer = new DDMDataStream(size, TYPE_OBJECT);
			buffer.set16bit(size - HEADER_LENGTH, 6);
			buffer.set16bit(DDMTerm.S38BUF, 8);
			_System.arraycopy(records, 0, buffer.data_, 10, records.GetSize());
			return buffer;
		}

		/// <summary>
		/// CMMUOW (commit) or RLLBCKUOW (rollback) of the unit of work.
		/// </summary>
		public static DDMRequestDataStream getRequestUnitOfWork(int codePoint)
		{
			var request = new DDMRequestDataStream(10);
			request.set16bit(4, 6);
			request.set16bit(codePoint, 8);
			return request;
		}

		/// <summary>
		/// A file command: the command header, DCLNAM, and room for extra bytes of parameters
		/// from offset 22.
		/// </summary>
		private static DDMRequestDataStream newFileRequest(int codePoint, CByteArray dclName, int extra)
		{
			var request = new DDMRequestDataStream(22 + extra);
			request.set16bit(16 + extra, 6);
			request.set16bit(codePoint, 8);
			request.set16bit(4 + DCLNAM_LENGTH, 10);
			request.set16bit(DDMTerm.DCLNAM, 12);
			_System.arraycopy(dclName, 0, request.data_, 14, DCLNAM_LENGTH);
			return request;
		}

		/// <summary>
		/// A file command with its S38OPTL at offset 22 and room for extra bytes from offset 30.
		/// </summary>
		private static DDMRequestDataStream newOptionRequest(int codePoint, CByteArray dclName, int type, int share, int data, int oper, int extra)
		{
			var request = newFileRequest(codePoint, dclName, 8 + extra);
			request.set16bit(8, 22);
			request.set16bit(DDMTerm.S38OPTL, 24);
			request.data_[26] = (byte)type;
			request.data_[27] = (byte)share;
			request.data_[28] = (byte)data;
			request.data_[29] = (byte)oper;
			return request;
		}
	}
}
