/*
 * Writes SCS text output to a plain file. startDoc opens the connection's file with its path
 * resolved to absolute, and endDoc closes it. drawText and newLine write in between, flushing
 * after each write, so they rely on startDoc having opened the writer first.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

namespace ixrinia.Communications
{
	[SuppressMessage("Design", "CA1001:Types that own disposable fields should be disposable", Justification = "Disposed in Dispose(bool)")]
	public class SCSTextWriter : SCSWriter
	{
		private StreamWriter? m_FileWriter = null;

		/// <summary>
		///
		/// </summary>
		public SCSTextWriter(ILoggerFactory loggerFactory, Connection connection)
			: base(loggerFactory, connection)
		{
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			// The StreamWriter is only disposed when called with disposing true, not from a
			// finalizer.
			if (disposing)
				m_FileWriter?.Dispose();
		}

		/// <summary>
		///
		/// </summary>
		protected override bool startDoc()
		{
			Logger.Trace($"SCS TextWriter.startDoc(): pszFile={Connection.PrinterFileName}");

			/////////////////////////////////////////
			// Open the file
			/////////////////////////////////////////
			string fileNameExpanded = DataPathResolver.RelativeToAbsolute(Connection.PrinterFileName);

			// Closing any writer still open lets startDoc run twice in a row without keeping the
			// previous file open.
			m_FileWriter?.Close();

			// Overwrite mode truncates the file for each document; otherwise each document is
			// appended after the earlier output.
			var fileMode = Connection.PrinterOverwriteFile ? FileMode.Create : FileMode.Append;
			var fileStream = new FileStream(fileNameExpanded, fileMode, FileAccess.Write);
			m_FileWriter = new StreamWriter(fileStream);

			return true;
		}

		/// <summary>
		///
		/// </summary>
		protected override void endDoc()
		{
			Logger.Trace("SCS TextWriter.endDoc()");

			/////////////////////////////////////////
			// Close the file
			/////////////////////////////////////////
			m_FileWriter?.Close();
			// Nulling the field makes a repeated endDoc do nothing.
			m_FileWriter = null;
		}

		/// <summary>
		///
		/// </summary>
		protected override void drawText(string text)
		{
			/////////////////////////////////////////
			// Write out what we are given
			/////////////////////////////////////////
			try
			{
				m_FileWriter!.Write(text);
				// Flushing after every write keeps the file current even if endDoc is never
				// reached.
				m_FileWriter.Flush();
			}
			catch (Exception error)
			{
				Logger.Error(error, "SCS TextWriter.drawText(): WriteFile failed");
				throw;
			}
		}

		/// <summary>
		///
		/// </summary>
		protected override void newLine()
		{
			Logger.Trace("SCS TextWriter.newLine()");
			// Lines end with CR LF, and the base newLine then runs its own line handling.
			m_FileWriter!.Write("\r\n");
			m_FileWriter.Flush();
			base.newLine();
		}
	}
}
