using ixrinia.Communications;
using ixrinia.Database;
using ixrinia.Fields;
using ixrinia.Objects;
using ixrinia.OpenAccess;
using ixrinia.Repository.Interfaces;
using ixrinia.Runtime;
using ixrinia.Utilities;
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace ixrinia.ApplicationContext.Builtin
{
	/// <summary>
	/// System related functions such as environment access, colors,
	/// program launching and data queries.
	/// </summary>
	public class SystemFunctions
	{
		/// <summary>
		/// ENVIRON(integer) -> string
		/// Returns the name of an environment variable in the name=value
		/// form that is stored in the operating system's Environment Variable
		/// Table.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value Environ(FunctionArguments args)
		{
			// An unknown variable name or an index past the end returns an empty string, not an
			// error.
			Value result = Value.From(string.Empty);
			IDictionary list = Environment.GetEnvironmentVariables();
			if (args[0].IsString)
			{
				string target = (string)args[0];
				foreach (DictionaryEntry de in list)
				{
					// Names are matched ignoring case, and the first match in dictionary order
					// wins.
					if (String.Compare(target, de.Key.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
					{
						result = Value.From(de.Value.ToString());
						break;
					}
				}
				return result;
			}
			else if (args[0].IsInteger)
			{
				// A numeric index walks the variables in the dictionary's enumeration order and
				// returns "name=value"; that order is not sorted and can change between runs.
				int target = (int)args[0];
				if (target < 0)
				{
					return Value.MakeError();
				}
				int pos = 0;
				foreach (DictionaryEntry de in list)
				{
					if (pos == target)
					{
						result = Value.From(String.Format("{0}={1}", de.Key, de.Value));
						break;
					}
					pos++;
				}
				return result;
			}
			else
			{
				return Value.MakeError();
			}
		}

		/// <summary>
		/// FIELD(string) -> field
		/// FIELD(integer, integer) -> field
		/// Returns a field object of the currently active form.
		/// </summary>
		/// <param name="runtimeEnvironment"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		public static Value Field(IRuntimeEnvironment runtimeEnvironment, FunctionArguments args)
		{
			Value result = Value.MakeError();
			if (args[0].IsString)
			{
				string fieldname = (string)args[0];
				IApplicationObject app = runtimeEnvironment.Globals.AppObject();
				if (app != null && app.ActiveForm != null)
				{
					// A missing application, active form or field name gives an error value rather
					// than null.
					IField field = app.ActiveForm.FindFieldByName(fieldname);
					if (field != null)
					{
						result = Value.FromObject(field);
					}
				}
				return result;
			}
			else if (args[0].IsNumeric)
			{
				if (args[1].IsNumeric)
				{
					int row = (int)args[0];
					int column = (int)args[1];

					IApplicationObject app = runtimeEnvironment.Globals.AppObject();
					if (app != null && app.ActiveForm != null)
					{
						// SingleOrDefault throws if two controls share the same row and column;
						// none found gives an error value.
						IField field = app.ActiveForm.Controls.SingleOrDefault(control => control.Row == row && control.Column == column);
						if (field != null)
						{
							result = Value.FromObject(field);
						}
					}
					return result;
				}
			}
			return result;
		}

		/// <summary>
		/// ISAPPRUNNING(string) -> boolean
		/// Returns whether an application is currently running.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value IsAppRunning(FunctionArguments args)
		{
			if (!args[0].IsString)
			{
				return Value.MakeError();
			}

			Value result = Value.From(false);
			if (SystemEnvironment.FindApplication((string)args[0]))
			{
				result = Value.From(true);
			}
			return result;
		}

		/// <summary>
		/// QBCOLOR(integer) -> color
		/// Return the RGB equivalent for a color in the QBColor palette.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value QBColor(FunctionArguments args)
		{
			Value result;

			if (!args[0].IsInteger)
			{
				return Value.MakeError();
			}
			else
			{
				int colorCode = (int)args[0];
				// Only codes 0 to 15 are mapped; anything else gives an error.
				switch (colorCode)
				{
					case 0: result = Value.From((long)LookColor.RGB_BLACK); break;
					case 1: result = Value.From((long)LookColor.RGB_DKBLUE); break;
					case 2: result = Value.From((long)LookColor.RGB_DKGREEN); break;
					case 3: result = Value.From((long)LookColor.RGB_DKCYAN); break;
					case 4: result = Value.From((long)LookColor.RGB_DKRED); break;
					case 5: result = Value.From((long)LookColor.RGB_DKPINK); break;
					case 6: result = Value.From((long)LookColor.RGB_DKYELLOW); break;
					case 7: result = Value.From((long)LookColor.RGB_GRAY); break;
					case 8: result = Value.From((long)LookColor.RGB_DKGRAY); break;
					case 9: result = Value.From((long)LookColor.RGB_BLUE); break;
					case 10: result = Value.From((long)LookColor.RGB_GREEN); break;
					case 11: result = Value.From((long)LookColor.RGB_CYAN); break;
					case 12: result = Value.From((long)LookColor.RGB_RED); break;
					case 13: result = Value.From((long)LookColor.RGB_PINK); break;
					case 14: result = Value.From((long)LookColor.RGB_YELLOW); break;
					case 15: result = Value.From((long)LookColor.RGB_WHITE); break;
					default: result = Value.MakeError(); break;
				}
			}
			return result;
		}

		/// <summary>
		/// RGB(integer, integer, integer) -> color
		/// Converts the RGB values into a single color value.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value Rgb(FunctionArguments args)
		{
			if (!args[0].IsInteger || !args[1].IsInteger || !args[2].IsInteger)
			{
				return Value.MakeError();
			}

			// Each component is cast to byte, so values outside 0 to 255 wrap instead of failing;
			// 256 becomes 0.
			return Value.From((long)LookColor.ConvertToCOLORREF((byte)args[0], (byte)args[1], (byte)args[2]));
		}

		/// <summary>
		/// SHELL(string, [, integer]) -> integer
		/// Launches an executable program.
		/// </summary>
		/// <param name="args">List of parameters.</param>
		/// <returns></returns>
		public static Value Shell(FunctionArguments args)
		{
			if (!args[0].IsString)
			{
				return Value.MakeError();
			}

			ProcessStartInfo psi = new ProcessStartInfo((string)args[0]);

			WindowState windowState = WindowState.Restored;
			if (args.Count > 1)
			{
				if (!args[1].IsNull)
				{
					// Any integer is cast to the window state without checking; values that are
					// not hidden, maximized or minimized fall through to the normal style.
					windowState = (WindowState)(int)args[1];
				}
			}

			switch (windowState)
			{
				case WindowState.Hidden:
					psi.WindowStyle = ProcessWindowStyle.Hidden;
					break;
				case WindowState.Maximized:
					psi.WindowStyle = ProcessWindowStyle.Maximized;
					break;
				case WindowState.Minimized:
					psi.WindowStyle = ProcessWindowStyle.Minimized;
					break;
				default:
					psi.WindowStyle = ProcessWindowStyle.Normal;
					break;
			}

			try
			{
				// The process handle is narrowed to a 32-bit integer, and any start failure
				// becomes an error value.
				return Value.From(Process.Start(psi).Handle.ToInt32());
			}
			catch (Exception)
			{
				return Value.MakeError();
			}
		}

		/// <summary>
		/// SQL(string, string) -> object
		/// Returns a wrapper object containing the SQL handle for accessing
		/// OpenAccess SQL
		/// </summary>
		/// <param name="repository"></param>
		/// <param name="dispatcher"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		public static Value SQL(IRepository repository, IDispatcher dispatcher, FunctionArguments args)
		{
			if (!args[0].IsString || !args[1].IsString)
			{
				return Value.MakeError();
			}
			string connName = (string)args[0];
			string selectStatement = (string)args[1];

			// The connection is looked up by name in the repository; an unknown name gives an
			// error.
			Connection conn = repository.ConnectionManager.Find(connName);
			if (conn == null)
				return Value.MakeError();

			IOpenAccessSqlWebServices wsSql = new OpenAccessSqlWebServices(new HttpWebRequestHelperFactory(), conn);
			// No cancellation token is passed, so the data source cannot be cancelled from here.
			return Value.FromObject(new OpenAccessSqlDataSource(dispatcher, wsSql, selectStatement, CancellationToken.None));
		}

		/// <summary>
		/// DBQUERY(int, string, string) -> object
		/// Returns a database data source.
		/// </summary>
		public static Value DbQuery(IDispatcher dispatcher, FunctionArguments args)
		{
			if (!args[0].IsInteger || !args[1].IsString || !args[2].IsString)
			{
				return Value.MakeError();
			}
			// The integer is cast to short before the enum check, so large values wrap before
			// validation.
			short connType = (short)args[0];
			string connectionString = (string)args[1];
			string selectStatement = (string)args[2];

			// An unknown server type or a blank connection string or statement gives an empty
			// string, not an error, so callers must check the result type.
			if (!Enum.IsDefined(typeof(DBServerType), connType) || string.IsNullOrWhiteSpace(connectionString) || string.IsNullOrWhiteSpace(selectStatement))
			{
				return Value.From(String.Empty);
			}

			IDbConnection conn = DbConnectionFactory.Instance.Create((DBServerType)connType, connectionString);
			return Value.FromObject(new DatabaseDataSource(dispatcher, conn, selectStatement, CancellationToken.None));
		}
	}
}
