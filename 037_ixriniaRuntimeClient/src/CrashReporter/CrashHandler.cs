using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CrashReporterTypes;
using ixrinia.Resources;

namespace ixrinia.CrashReporter
{
	/// <summary>
	/// The crash reporter of the WPF programs (client, SmartFrame, IDE): an exception nothing
	/// handled is written as a crash report (CrashReport's text) to the crash report folder, the
	/// user is told where, and the program ends.
	/// </summary>
	public static class CrashHandler
	{
		private static int s_Reporting;

		/// <summary>
		/// %LOCALAPPDATA%\Newlook\CrashReports.
		/// </summary>
		public static string ReportFolder { get; set; } =
			Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Newlook", "CrashReports");

		/// <summary>
		/// Reports the exceptions the application's dispatcher, the other threads and unobserved
		/// tasks leave unhandled.
		/// </summary>
		public static void Register(Application application)
		{
			if (application == null) throw new ArgumentNullException(nameof(application));

			application.DispatcherUnhandledException += (sender, args) =>
			{
				var path = Report(args.Exception);
				args.Handled = true;
				ShowReportWritten(path);
				application.Shutdown(1);
			};
			AppDomain.CurrentDomain.UnhandledException += (sender, args) => Report(args.ExceptionObject as Exception);
			TaskScheduler.UnobservedTaskException += (sender, args) => Report(args.Exception);
		}

		/// <summary>
		/// Writes the report of the exception; returns its file, or null when it could not be
		/// written (or another report is being written).
		/// </summary>
		public static string Report(Exception exception)
		{
			if (exception == null || Interlocked.Exchange(ref s_Reporting, 1) == 1)
			{
				return null;
			}

			try
			{
				return WriteReport(CreateReport(exception), ReportFolder);
			}
			catch (Exception)
			{
				return null;
			}
			finally
			{
				Interlocked.Exchange(ref s_Reporting, 0);
			}
		}

		/// <summary>
		/// The crash report of the exception: the exception and its inner exceptions, the
		/// program, the machine and the user.
		/// </summary>
		public static CrashReport CreateReport(Exception exception)
		{
			var process = Process.GetCurrentProcess();
			var entry = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
			var exceptions = new List<CrashExceptionInfo>();
			for (var current = exception; current != null; current = current.InnerException)
			{
				exceptions.Add(new CrashExceptionInfo
				{
					Type = current.GetType().FullName,
					Message = current.Message,
					Source = current.Source ?? string.Empty,
					Method = current.TargetSite == null ? string.Empty : current.TargetSite.DeclaringType?.FullName + "." + current.TargetSite.Name,
					HResult = current.HResult,
					StackTrace = current.StackTrace ?? string.Empty,
				});
			}

			var stackTrace = exception.StackTrace ?? string.Empty;
			return new CrashReport
			{
				ExceptionTime = DateTime.Now,
				RunningTime = (long)(DateTime.Now - process.StartTime).TotalSeconds,
				WorkingSet = Environment.WorkingSet,
				Is64BitWindows = Environment.Is64BitOperatingSystem,
				ApplicationPath = entry.Location,
				ApplicationVersion = entry.GetName().Version?.ToString() ?? string.Empty,
				CLRVersion = Environment.Version.ToString(),
				CommandLine = Environment.CommandLine,
				CurrentCulture = CultureInfo.CurrentCulture.Name,
				CurrentDirectory = Environment.CurrentDirectory,
				FrameworkVersion = System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription,
				HashCode = Hash(exception.GetType().FullName + stackTrace),
				MachineName = Environment.MachineName,
				UserName = Environment.UserName,
				WindowsUser = Environment.UserDomainName + "\\" + Environment.UserName,
				WindowsVersion = Environment.OSVersion.ToString(),
				ThreadName = Thread.CurrentThread.Name ?? string.Empty,
				StackTrace = stackTrace,
				Exceptions = exceptions.ToArray(),
			};
		}

		/// <summary>
		/// Writes the report's text to a new file "crash-yyyyMMdd-HHmmss.txt" in the folder.
		/// </summary>
		public static string WriteReport(CrashReport report, string folder)
		{
			Directory.CreateDirectory(folder);
			var name = "crash-" + report.ExceptionTime.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
			var path = Path.Combine(folder, name + ".txt");
			for (int i = 2; File.Exists(path); i++)
			{
				path = Path.Combine(folder, name + "-" + i + ".txt");
			}

			File.WriteAllText(path, report.ToFormattedString(), Encoding.UTF8);
			return path;
		}

		/// <summary>
		/// Eight hex digits identifying the kind of crash (same exception type and stack, same
		/// hash).
		/// </summary>
		private static string Hash(string text)
		{
			using (var sha1 = SHA1.Create())
			{
				var bytes = sha1.ComputeHash(Encoding.UTF8.GetBytes(text));
				return BitConverter.ToString(bytes, 0, 4).Replace("-", string.Empty);
			}
		}

		private static void ShowReportWritten(string path)
		{
			var message = UIStrings.CrashReportApology + (path == null ? string.Empty : Environment.NewLine + Environment.NewLine + path);
			MessageBox.Show(message, UIStrings.CrashReportTitle, MessageBoxButton.OK, MessageBoxImage.Error);
		}
	}
}
