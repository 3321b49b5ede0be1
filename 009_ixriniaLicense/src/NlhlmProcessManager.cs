/*
 * Finds or launches the host license manager executable and hands out wrappers around its
 * top-level window. StartProcessAsync first looks for a window of the configured class, and only
 * when none exists does it start the executable from the application directory, wait on a named
 * event for it to come up, and look for the window again. Each returned handle can find a child
 * window by class and send it blocking messages with a 60-second timeout. Apart from the logger,
 * nothing is kept between calls, so every lookup queries the window system afresh.
 */
using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ixrinia.License
{
   public class NlhlmProcessManager : IHostLicenseProcessManager
   {
      public NlhlmProcessManager(ILoggerFactory loggerFactory)
      {
         Logger = loggerFactory.CreateLogger(LogCategory.License);
         Logger.Info($"{nameof(NlhlmProcessManager)} created");
      }

      /// <summary>
      /// Only looks and never starts anything, so it returns null when no window of the configured
      /// class exists.
      /// </summary>
      public IProcessHandle GetProcess()
      {
         return GetWindowHandle();
      }

      public async Task<IProcessHandle> StartProcessAsync()
      {
         ProcessHandle handle = GetWindowHandle();

         if (handle == null)
         {
            if (!await StartNlhlmProcessAsync().ConfigureAwait(false))
            {
               return null;
            }

            // A successful start only means the executable ran or signalled; if its window is
            // still missing at this point, null is returned and there is no retry.
            handle = GetWindowHandle();
            if (handle == null) 
            { 
               return null; 
            }
         }

         return handle;
      }

      private async Task<bool> StartNlhlmProcessAsync()
      {
         string hostLicenseManagerExePath = AppPathResolver.RelativeToAbsolute("ixrinia.nlhlm.exe");

         // When the executable is absent no start is attempted, and StartProcessAsync then yields
         // null.
         if (!File.Exists(hostLicenseManagerExePath))
         {
            Logger.Error($"A 'ixrinia.nlhlm.exe' process could not be found");
            return false;
         }

         Logger.Info($"Starting '{hostLicenseManagerExePath}' process...");
         try
         {
            Process hostLicenseManagerEXE = new Process();
            hostLicenseManagerEXE.StartInfo.FileName = hostLicenseManagerExePath;
            hostLicenseManagerEXE.StartInfo.CreateNoWindow = true;

            // The configured argument is passed only when this feature flag is on; otherwise the
            // process starts with no arguments.
            if (Features.UniqueHostLicenseManager.IsEnabled)
            {
               hostLicenseManagerEXE.StartInfo.Arguments = HostLicenseStaticConfiguration.CommandLineArg;
            }

            hostLicenseManagerEXE.Start();
         }
         catch (Exception ex)
         {
            Logger.Error($"Error starting '{hostLicenseManagerExePath}' process: {ex.Message}.");
            return false;
         }

         Logger.Info($"Waiting for '{hostLicenseManagerExePath}' process to start");
         // If the window already exists right after Start there is nothing to wait for, so the
         // method reports success.
         ProcessHandle handle = GetWindowHandle();
         if (handle == null)
         {
            // save it as the NLHLM is going to try to open it only when starting itself
            string eventName = HostLicenseStaticConfiguration.HostlicenseEventName;
            // Opening the event by name joins the same kernel event that the started process
            // signals; it begins unsignaled and, being manual-reset, stays signaled once set.
            using var autoResetEvent = new EventWaitHandle(false,
               EventResetMode.ManualReset,
               eventName);
            try
            {
               // Waits up to 60000 ms, which is one minute; signaled is false on timeout.
               bool signaled = await autoResetEvent.ToTask(TimeSpan.FromMilliseconds(60000)).ConfigureAwait(false);
               // The event is cleared so that a later start does not see this signal and return
               // before its own process is up.
               autoResetEvent.Reset();
               if (!signaled)
               {
                  Logger.Error($"Timed out waiting for '{hostLicenseManagerExePath}' to start.");
                  return false;
               }
               else
               {
                  return true;
               }
            }
            catch (Exception ex)
            {
               Logger.Error(ex, $"Exception occurred while waiting for '{hostLicenseManagerExePath}' to start.");
               return false;
            }
         }

         return true;
      }

      private ILogger Logger { get; }

      [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
      static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

      /// <summary>
      /// Matches on window class only, with a null title; IntPtr.Zero means no match and becomes
      /// null.
      /// </summary>
      private ProcessHandle GetWindowHandle()
      {
         IntPtr pr = FindWindow(HostLicenseStaticConfiguration.HostLicenseWindowClassName, null);
         if (pr != IntPtr.Zero)
         {
            return new ProcessHandle(pr);
         }

         return null;
      }

      private class ProcessHandle : IProcessHandle
      {
         public ProcessHandle(IntPtr ptr)
         {
            Handle = ptr;
         }

         private IntPtr Handle { get; }

         /// <summary>
         /// Searches this window's children, from the first one onward, for the given class;
         /// returns null when none match.
         /// </summary>
         public IProcessHandle FindByWindowClass(string windowClass)
         {
            IntPtr pr = Win32Pinvoke.FindWindowEx(Handle, IntPtr.Zero, windowClass, null);
            if (IntPtr.Zero != pr)
            {
               return new ProcessHandle(pr);
            }

            return null;
         }

         public uint SendMessage(uint msg, uint wParam, uint lParam)
         {
            uint result;
            // SMTO_BLOCK makes the calling thread wait up to 60000 ms for the window to handle the
            // message; result receives the window's reply.
            uint ret = Win32Pinvoke.SendMessageTimeout(Handle, msg, wParam, lParam, Win32Pinvoke.SendMessageTimeoutFlags.SMTO_BLOCK, 60000, out result);
            // A zero return means the send failed; the last Win32 error is read at once so no
            // other call replaces it.
            if (ret == 0)
            {
               int lastErrorCode = System.Runtime.InteropServices.Marshal.GetLastWin32Error();

               if (lastErrorCode == 1460)
               {
                  throw new TimeoutException();
               }
               else
               {
                  throw new Win32Exception((uint)lastErrorCode);
               }
            }

            return result;
         }
      }
   }
}
