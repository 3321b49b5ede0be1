/*
 * Parses startup arguments into typed settings and records the ones it rejects. Apply walks the
 * tokens in order and routes each by its prefix to helper methods. These set properties here,
 * change DebugSingleton logging, the data path or the culture, and put bad input in
 * InvalidParametersList, with optional messages in ExceptionMessageList. ParseCommandLine splits a
 * raw command-line string into tokens, honouring double quotes. Apply can be called more than
 * once: later values overwrite single-valued settings, while log categories and the lists
 * accumulate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using ixrinia.License;
using ixrinia.Recognition;
using ixrinia.Resources;
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;

// ReSharper disable StringLiteralTypo

namespace ixrinia.RuntimeClient
{
	using Version = System.Version;

	// http://msdn.microsoft.com/en-us/library/4k3dthy2(v=vs.110).aspx
	public class CommandLineParameters
	{
		#region Constructors

		public CommandLineParameters()
		{
		}

		public CommandLineParameters(params string[] arguments)
				: this((IEnumerable<string>)arguments)
		{
		}

		public CommandLineParameters(IEnumerable<string> arguments)
		{
			Apply(arguments);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Arguments are checked in a fixed order. Blank ones are skipped. Every other one is first
		/// added to AppliedParameterList, even if it is later rejected. A string that parses as a
		/// Version, such as "1.2.1", is taken as the version before any prefix test. Dash prefixes
		/// are matched case-insensitively on their first two characters only, so an unlisted option
		/// such as "-quiet" reaches ProcessStandaloneArgument through the final else.
		/// </summary>
		public void Apply(IEnumerable<string> arguments)
		{
			foreach (var arg in arguments)
			{
				if (string.IsNullOrWhiteSpace(arg))
				{
					continue;
				}

				AppliedParameterList.Add(arg);

				if (Version.TryParse(arg, out var version))
				{
					Version = version;
					continue;
				}

				// Plain arguments lose any leading backslashes. They become StartupUrl if they
				// look like a URL and StartupFile otherwise; a second one overwrites the first.
				if (!arg.StartsWith("-", StringComparison.Ordinal))
				{
					var value = arg.TrimStart('\\');
					if (Validate.IsUrl(value))
					{
						StartupUrl = value;
					}
					else
					{
						StartupFile = value;
					}
				}
				else if (arg.StartsWith("--", StringComparison.Ordinal))
				{
					ProcessExtendedOptions(arg);
					continue;
				}
				else if (arg.StartsWith("-c", StringComparison.OrdinalIgnoreCase))
				{
					StartupConnection = arg.Substring(2).RemoveQuotes();
				}
				else if (arg.StartsWith("-d", StringComparison.OrdinalIgnoreCase))
				{
					ProcessDebugOptions(arg.Substring(2));
				}
				else if (arg.StartsWith("-i", StringComparison.OrdinalIgnoreCase))
				{
					// The text after "-i" is stripped of leading slashes and resolved against the
					// data path. "-ifoo.gmp" becomes StartupSolution only if that file exists;
					// otherwise it goes to ProcessStandaloneArgument, which rejects it.
					var value = DataPathResolver.RelativeToAbsolute(arg.Substring(2).TrimStart('/', '\\'));
					if (File.Exists(value))
					{
						// Locate any invalid parameter, e.g. "-ifoo.gmp", and remove it from the paramter list
						foreach (var p in InvalidParametersList.Reverse<string>())
						{
							if (p.StartsWith("-i", StringComparison.OrdinalIgnoreCase))
							{
								WarningParameter(p);
								InvalidParametersList.Remove(p);
							}
						}

						StartupSolution = value;
					}
					else
					{
						ProcessStandaloneArgument(arg);
					}
				}
				else if (arg.StartsWith("-r", StringComparison.OrdinalIgnoreCase))
				{
					StartupRunnable = arg.Substring(2).RemoveQuotes();
				}
				else if (arg.StartsWith("-t", StringComparison.OrdinalIgnoreCase))
				{
					// The value is in seconds, parsed with the current culture, so "-t90" gives 90
					// seconds. Anything that does not parse, including a bare "-t", ends up
					// rejected.
					var value = arg.Substring(2);
					if (double.TryParse(value, out var timeout))
					{
						KeepAliveTimeout = TimeSpan.FromSeconds(timeout);
					}
					else
					{
						ProcessStandaloneArgument(arg);
					}
				}
				else if (arg.StartsWith("-v", StringComparison.OrdinalIgnoreCase))
				{
					ProcessViewModeOptions(arg.Substring(2));
				}
				else
				{
					ProcessStandaloneArgument(arg);
				}
			}
		}

		/// <summary>
		/// MemberwiseClone shares the list instances, so the clone is given its own copies of the
		/// applied, invalid and warning parameter lists.
		/// </summary>
		public CommandLineParameters Clone()
		{
			// ExceptionMessageList and SupportedParametersList have no setters and are not
			// replaced here, so the clone and the original keep sharing those two lists.
			var clone = (CommandLineParameters)MemberwiseClone();
			clone.AppliedParameterList = new List<string>(AppliedParameterList);
			clone.InvalidParametersList = new List<string>(InvalidParametersList);
			clone.WarningParametersList = new List<string>(WarningParametersList);
			return clone;
		}

		public void Apply(string commandLine)
		{
			// Passes retainQuotes as false, unlike the static default, so quoted values reach
			// Apply without their quotes.
			Apply(ParseCommandLine(commandLine, false));
		}

		/// <summary>
		/// Splits on whitespace outside double quotes. A quote starts quoting only when not already
		/// inside one, and the next quote ends the token even if text follows it. Example with
		/// retainQuotes false: -c"my host" x yields the tokens -cmy host and x; with true, the
		/// first token keeps both quotes. Runs of whitespace give no empty tokens, because a token
		/// is emitted only when the builder holds text.
		/// </summary>
		public static IEnumerable<string> ParseCommandLine(string commandLine, bool retainQuotes = true)
		{
			if (string.IsNullOrWhiteSpace(commandLine))
			{
				yield break;
			}

			var builder = new StringBuilder();
			var inQuote = false;

			foreach (var ch in commandLine)
			{
				if (ch == '"' && !inQuote)
				{
					inQuote = true;
					if (retainQuotes)
					{
						builder.Append(ch);
					}
				}
				else if (ch != '"' && (inQuote || !char.IsWhiteSpace(ch)))
				{
					builder.Append(ch);
				}
				else if (builder.Length > 0)
				{
					if (ch == '"' && retainQuotes)
					{
						builder.Append(ch);
					}

					var token = builder.ToString();
					builder.Clear();
					inQuote = false;
					yield return token;
				}
			}

			if (builder.Length > 0)
			{
				yield return builder.ToString();
			}
		}

		#endregion

		#region App Command Line Args

		/// <summary>
		/// Gets the command line arguments after the command name.
		/// </summary>
		/// <returns>
		/// Returns an array of strings representing the commandline arguments after the command name. 
		/// </returns>
		public static string[] AppCommandLineArgs => Environment.GetCommandLineArgs().Skip(1).ToArray();

		#endregion

		#region Arguments

		public LookColor BackColor { get; set; }
		public bool SaveLastScreen { get; private set; }

		/// <summary>
		/// -ee: Edit Everything
		/// </summary>
		public bool EditEverythingInEmulator { get; private set; }

		/// <summary>
		/// Opens the application configurator for editing and connections
		/// /deployment
		/// </summary>
		public bool EditDeployment { get; set; }

		public LookColor ForeColor { get; set; }
		public bool? HideConnectionDialog { get; set; }
		public HideToolbars HideMenusAndToolBars { get; set; }
		public bool HideDeveloperTools { get; set; }

		/// <summary>
		/// Keep Alive Timeout
		/// </summary>
		public TimeSpan? KeepAliveTimeout { get; private set; }

		public bool HideZoom { get; set; }
		public bool NoTelnetEnvVar3270 { get; private set; }
		public string StartupConnection { get; private set; }
		public string StartupFile { get; private set; }
		public string StartupHtml { get; private set; }
		public string StartupRunnable { get; private set; }
		public string StartupSolution { get; set; }
		public string StartupUrl { get; private set; }
		public bool IsRecordingUsage { get; private set; }
		public SquirrelState SquirrelState { get; private set; }
		public bool Quiet { get; private set; }

		public ProductType ProductType { get; private set; } = ProductType.None;
		/// <summary>
		/// Googly unless a view-mode letter from -v, -e or -n changes it.
		/// </summary>
		public RecognitionLevel StartupRecognitionLevel { get; private set; } = RecognitionLevel.Googly;
		public Version Version { get; private set; }

		public List<string> ExceptionMessageList { get; } = new List<string>();
		/// <summary>
		/// Starts with two entries. Each failed --datapath appends one more, so repeated failures
		/// add duplicates.
		/// </summary>
		public List<string> SupportedParametersList { get; } = new List<string>
				{
					"-soarchitect",
					"-d<debug options>",
				};

		public List<string> AppliedParameterList { get; private set; } = new List<string>();
		public List<string> InvalidParametersList { get; private set; } = new List<string>();
		public List<string> WarningParametersList { get; private set; } = new List<string>();

		#endregion

		#region Setting Arguments

		/// <summary>
		/// Receives the whole argument, lowercased for matching, so -EE and -ee behave the same.
		/// Any argument not listed here is recorded as invalid.
		/// </summary>
		private void ProcessStandaloneArgument(string argument)
		{
			switch (argument.ToLower())
			{
				// Emulate viewable terminal (24x80) (allowable for all licenses)
				case "-e":
					ProcessViewModeOptions("e");
					break;

				case "-ee":
					EditEverythingInEmulator = true;
					break;

				// Hide menus, toolbars, function keys and status bar
				case "-h":
					HideMenusAndToolBars = HideToolbars.HideMenu | HideToolbars.HideTool | HideToolbars.HideFunctionKeys | HideToolbars.HideStatus;
					break;

				// Save the last screen
				case "-l":
					SaveLastScreen = true;
					break;

				// Edit screens using non viewable screen size (allowable for all licenses)
				case "-n":
					ProcessViewModeOptions("n");
					break;

				case "-nibbleknobbysnuts":
					EditDeployment = true;
					break;

				case "-q":
				case "-quiet":
					// Without a registered or requested license, the quiet switch is ignored
					// silently rather than reported as invalid.
					if (!LicenseSingleton.License.IsRegistered && !LicenseSingleton.License.IsRequested)
					{ break; }
					Quiet = true;
					break;

				case "-soarchitect":
					break;

				default:
					InvalidParameter(argument);
					break;
			}
		}

		/// <summary>
		/// The text after "--" is split at the first "=". The name is lowercased but the value
		/// keeps its case, so --lang=fr-FR gives the name lang and the value fr-FR. A name with no
		/// "=" that starts with squirrel goes to ProcessSquirrelOptions; with an "=" it falls
		/// through to the switch and is rejected.
		/// </summary>
		private void ProcessExtendedOptions(string argument)
		{
			var optionName = argument.Substring(2);
			var optionValue = string.Empty;
			var index = optionName.IndexOf("=", StringComparison.Ordinal);
			if (index >= 0)
			{
				optionValue = optionName.Substring(index + 1);
				optionName = optionName.Substring(0, index).ToLower();
			}
			else if (optionName.StartsWith("squirrel", StringComparison.OrdinalIgnoreCase))
			{
				ProcessSquirrelOptions(optionName);
				return;
			}

			string context;
			switch (optionName.ToLower())
			{
				/* Background Color in HTML hex-format. Use with --backcolor=FFFFCC */
				case "backcolor":
					// A colour that does not parse is ignored without being reported.
					if (LookColor.TryParse(optionValue, out var backColor))
					{
						BackColor = backColor;
					}
					break;

				case "datapath":
					if (Directory.Exists(optionValue))
					{
						DataPathResolver.BasePath = optionValue;
					}
					else
					{
						InvalidParameter(argument, UIStrings.DirectoryDoesNotExist);
						AddInternalSupportedParameter("--datapath=\"<fully-qualified-directory>\"");
					}
					break;

				case "features":
					// On failure, the rejected entry is rebuilt from the context that
					// Features.Enable reports, not from the original argument.
					if (!Features.Enable(optionValue, out context))
					{
						InvalidParameter($"--features={context}");
					}
					break;

				/* Foreground Color in HTML hex-format. Use with --forecolor=FF0000 */
				case "forecolor":
					if (LookColor.TryParse(optionValue, out var foreColor))
					{
						ForeColor = foreColor;
					}
					break;

				case "html":
					optionValue = DataPathResolver.RelativeToAbsolute(optionValue);
					if (File.Exists(optionValue))
					{
						StartupHtml = optionValue;
					}
					else
					{
						InvalidParameter(argument, UIStrings.FileDoesNotExist);
					}
					break;

				case "lang":
					if (!LanguageHelper.SetCulture(optionValue))
					{
						InvalidParameter(argument, UIStrings.LanguageNotSupported);
					}
					break;

				case "notelnetenvvar3270":
					NoTelnetEnvVar3270 = true;
					break;

				case "record":
					IsRecordingUsage = true;
					break;

				case "trace":
				case "logcategory":
					// Parsed categories are ORed into the current set, so several --trace options
					// and the -d letters accumulate.
					if (DebugSingleton.TryParse(optionValue, out LogCategory logCategory))
					{
						DebugSingleton.LogCategory |= logCategory;
					}
					else
					{
						InvalidParameter(argument);
					}
					break;

				case "loglevel":
					if (Enum.TryParse(optionValue, true, out LogLevel logLevel))
					{
						DebugSingleton.LogLevel = logLevel;
					}
					else
					{
						InvalidParameter(argument);
					}
					break;

				case "hidedevelopertools":
					HideDeveloperTools = true;
					break;

				case "hidezoom":
					HideZoom = true;
					break;

				// https://msdn.microsoft.com/en-us/library/system.windows.forms.toolstripitemdisplaystyle(v=vs.110).aspx
				case "hidetoolbars":
					// Parsing is case-sensitive here. A value that does not parse clears the flags
					// to None instead of being reported.
					var tools = Enum.TryParse(optionValue, out HideToolbars hideToolbars) ? hideToolbars : HideToolbars.None;
					HideMenusAndToolBars = tools;
					break;

				// These names are accepted with no effect, so they are not reported as invalid.
				case "enableautomationpeers":
					break;

				case "chromeremotedebuggingport":
					break;

				case "disableautoproductupdate":
					break;

				case "disablehints":
					break;

				case "disablestartuppage":
					break;

				default:
					InvalidParameter(argument);
					break;
			}
		}

		private void AddInternalSupportedParameter(string parameter)
		{
			SupportedParametersList.Add(parameter);
		}

		/// <summary>
		/// Each character after -d is a separate switch, so -dai adds the Email and Internet
		/// categories. The letters c, d, e, n and s are accepted without effect. Every other
		/// character is recorded as its own invalid entry, for example -db.
		/// </summary>
		private void ProcessDebugOptions(string argument)
		{
			argument = argument.ToLower();

			foreach (var value in argument)
			{
				switch (value)
				{
					// Accepted without effect
					case 'c':
					case 'd':
					case 'e':
					case 'n':
					case 's':
						break;

					// Email Category
					case 'a':
						DebugSingleton.LogCategory |= LogCategory.Email;
						break;

					// Internet Category
					case 'i':
						DebugSingleton.LogCategory |= LogCategory.Internet;
						break;

					// Favorites Category
					case 'f':
						DebugSingleton.LogCategory |= LogCategory.Favorites;
						break;

					// Internet and IBM i Categories
					case '5':
						DebugSingleton.LogCategory |= LogCategory.Internet;
						DebugSingleton.LogCategory |= LogCategory.IBMi;
						break;

					// Field-control language Category
					case 'j':
						DebugSingleton.LogCategory |= LogCategory.FCL;
						break;

					// Control actions Category
					case 'k':
						DebugSingleton.LogCategory |= LogCategory.ControlActions;
						break;

					// LookHelp Category
					case 'l':
						DebugSingleton.LogCategory |= LogCategory.LookHelp;
						break;

					// Mailbag Category
					case 'm':
						DebugSingleton.LogCategory |= LogCategory.Mailbag;
						break;

					// OnlineObjects Category
					case 'o':
						DebugSingleton.LogCategory |= LogCategory.OnlineObjects;
						break;

					// Print Category
					case 'p':
						DebugSingleton.LogCategory |= LogCategory.Print;
						break;

					// ReplicationCenter and Favorites Category
					case 'r':
						DebugSingleton.LogCategory |= LogCategory.Replication | LogCategory.Favorites;
						break;

					// TN5250 Category
					case 't':
						DebugSingleton.LogCategory |= LogCategory.TN5250;
						break;

					// UI Category
					case 'u':
						DebugSingleton.LogCategory |= LogCategory.UI;
						break;

					// XCO Category
					case 'y':
						DebugSingleton.LogCategory |= LogCategory.XCO;
						break;

					// Macros Category
					case '1':
						DebugSingleton.LogCategory |= LogCategory.Macros;
						break;

					// Window Category
					case '2':
						DebugSingleton.LogCategory |= LogCategory.Window;
						break;

					// Activity Category
					case '3':
						DebugSingleton.LogCategory |= LogCategory.Activity;
						break;

					// Sandbox category
					case '4':
						DebugSingleton.LogCategory |= LogCategory.Sandbox;
						break;

					case 'b':
					case 'g':
					case 'h':
					case 'q':
					case 'v':
					case 'w':
					case 'x':
					default:
						InvalidParameter("-d" + value);
						break;
				}
			}
		}

		/// <summary>
		/// Receives the name without its leading dashes, such as squirrel-install, and keeps what
		/// follows the first hyphen. A version given as the next argument, as in the example, is a
		/// separate token that Apply stores in Version. An unrecognised action resets SquirrelState
		/// to None.
		/// </summary>
		private void ProcessSquirrelOptions(string argument)
		{
			// --squirrel-install 1.2.1
			var index = argument.IndexOf("-", StringComparison.Ordinal);
			argument = argument.Substring(index + 1);

			switch (argument.ToLower())
			{
				case "install":
					SquirrelState = SquirrelState.Install;
					break;
				case "firstrun":
					SquirrelState = SquirrelState.FirstRun;
					break;
				case "updated":
					SquirrelState = SquirrelState.Updated;
					break;
				case "obsolete":
					SquirrelState = SquirrelState.Obsolete;
					break;
				case "uninstall":
					SquirrelState = SquirrelState.Uninstall;
					break;
				default:
					SquirrelState = SquirrelState.None;
					break;
			}
		}

		/// <summary>
		/// Each letter overwrites StartupRecognitionLevel, so the last valid letter wins: -ver ends
		/// as Robotic. Unknown letters are rejected one by one.
		/// </summary>
		private void ProcessViewModeOptions(string argument)
		{
			argument = argument.ToLower();

			foreach (var value in argument)
			{
				switch (value)
				{
					case 'e':
						// Edit Everything In Client mode (non-interactive)
						StartupRecognitionLevel = RecognitionLevel.Client;
						break;

					case 'n':
						// Edit In New Terminal Size
						StartupRecognitionLevel = RecognitionLevel.Noodle;
						break;

					case 'g':
						// Run (Googly)
						StartupRecognitionLevel = RecognitionLevel.Googly;
						break;

					case 'r':
						// Run In Robotic Mode (non-interactive)
						StartupRecognitionLevel = RecognitionLevel.Robotic;
						break;

					default:
						InvalidParameter("-v" + value);
						break;
				}
			}
		}

		#endregion

		#region Invalids

		public string InvalidParameters => string.Join(", ", InvalidParametersList);

		/// <summary>
		/// Entries that a valid -i later moves to the warnings no longer count against this.
		/// </summary>
		public bool IsValid => InvalidParametersList.Count == 0;

		/// <summary>
		/// When a message is given, it goes to a separate list, so ExceptionMessageList entries do
		/// not line up by index with InvalidParametersList.
		/// </summary>
		private void InvalidParameter(string argument, string message = "")
		{
			InvalidParametersList.Add(argument);

			if (!string.IsNullOrEmpty(message))
			{
				ExceptionMessageList.Add(message);
			}
		}

		#endregion

		#region Warnings

		public string WarningParameters => string.Join(", ", WarningParametersList);

		public bool HasWarning => WarningParametersList.Count > 0;

		private void WarningParameter(string argument)
		{
			WarningParametersList.Add(argument);
		}

		#endregion
	}
}
