/*
 * Splits the process command line into the application's own arguments once, in the static
 * constructor, and each instance then reads those arguments. Dash switches pick an installer event
 * state, the first bare argument that resolves becomes the project, and a bare argument that fails
 * to resolve is recorded as the missing file name. The static array is filled before any instance
 * is built, so every instance sees the same filtered list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ixrinia.RuntimeClient
{
   public class CommandLineParameters
   {
      static CommandLineParameters()
      {
         string[] commandLineArgs = CommandLineHelper.GetCommandLineArgs();
         List<string> appCommandLineArgs = new List<string>();
         for (int index = 0; index < commandLineArgs.Length; index++)
         {
            string arg = commandLineArgs[index];
            // A "-runtime" argument keeps a middle slice of the whole command line: with six args
            // it skips the first and takes 6 - 4 = 2, so only indices 1 and 2 are added; with
            // three or fewer args nothing is added.
            if (arg.StartsWith("-runtime"))
            {
               if (commandLineArgs.Length > 3)
               {
                  appCommandLineArgs.AddRange(commandLineArgs.Skip(1).Take(commandLineArgs.Length - 4));
               }
            }
            else if (!arg.StartsWith("-"))
            {
               // The first bare argument brings itself and every argument after it into the list.
               appCommandLineArgs.AddRange(commandLineArgs.Skip(index).Take(commandLineArgs.Length - index));
            }
            else
            {
               appCommandLineArgs.Add(arg);
            }
         }
         AppCommandLineArgs = appCommandLineArgs.ToArray();
      }
      public CommandLineParameters()
      {
         // Unknown dash switches are ignored, so SquirrelState stays None unless one of the four
         // known switches is present; if several are given, the last one wins.
         for (int index = 0; index < AppCommandLineArgs.Length; ++index)
         {
            string arg = AppCommandLineArgs[index];
            if (arg.StartsWith("-"))
            {
               switch (arg)
               {
                  case "-squirrelInstall":
                     SquirrelState = SquirrelState.Install;
                     break;
                  case "-squirrelUpdated":
                     SquirrelState = SquirrelState.Updated;
                     break;
                  case "-squirrelUninstall":
                     SquirrelState = SquirrelState.Uninstall;
                     break;
                  case "-squirrelObsolete":
                     SquirrelState = SquirrelState.Obsolete;
                     break;
               }
            }
            else
            {
               // Once a project has resolved, later bare arguments are skipped, so the first that
               // resolves is kept.
               if (Project != null)
               {
                  continue;
               }
               try
               {
                  Project = FileResolver.GetLatestProject(arg);
               }
               catch (Exception)
               {
                  // A failed lookup only records the name; each later failure overwrites it, and
                  // Project stays null.
                  FileNotFoundName = arg;
               }
            }
         }
      }
      public string FileNotFoundName { get; private set; }
      public SquirrelState SquirrelState { get; } = SquirrelState.None;
      public string Project { get; }
      public static string[] AppCommandLineArgs { get; private set; } = { };
   }
}
