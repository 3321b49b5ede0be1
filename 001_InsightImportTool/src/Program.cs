/*
 * Command-line entry point: takes a log path and an optional output path, parses the log into an
 * InsightRecording and writes its text to the output file. It returns 0 on success and 1 on bad
 * arguments or any failure.
 */
using System;
using System.IO;

namespace Insight_Import_Tool
{
    class Program
    {
        static int Main(string[] args)
        {
            // A wrong argument count prints usage and waits for Enter before exiting.
            if (args.Length < 1 || args.Length > 2)
            {
                Console.WriteLine("Usage: <input-log-file> [output-recording-file]");
                Console.WriteLine("Press enter to exit...");
                Console.ReadLine();
                return 1;
            }

				InsightRecording recording = null;
				string logFile = args[0];
            string outFile = "";

            if(args.Length > 1)
            {
                outFile = args[1];
            }
            else
            {
                // The default output sits beside the log with extension .nlrecording:
                // logs/session.txt becomes logs/session.nlrecording.
                string dir = Path.GetDirectoryName(Path.GetFullPath(logFile));
                string noExt = Path.GetFileNameWithoutExtension(logFile);
                outFile = dir + Path.DirectorySeparatorChar + noExt + ".nlrecording";
            }

            try
            {
                // All parsing happens inside the constructor, so any read or format error is
                // reported here.
                recording = new InsightRecording(logFile);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error processing file");
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                return 1;
            }

            if(recording != null)
            {
                try
                {
                    // StreamWriter creates or overwrites the output file; ToString runs inside
                    // this try, so its date parsing errors land here too.
                    using (StreamWriter sw = new StreamWriter(outFile))
                    {
                        sw.Write(recording.ToString());
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error saving recording");
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                    return 1;
                }
            }
            

            return 0;
        }
    }
}
