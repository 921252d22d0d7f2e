/*
 * A caller's part, and no more: logs each message, one caught error with WriteError, one write
 * while logging is off (not written), then prints the log file.
 */
using ErrorSystem;
using System;
using System.IO;

namespace Example
{
    internal class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: Example.exe CLIENT_ID APP_ID LOG_FILE MESSAGE...");
                return 1;
            }

            XmlLogger logger = new XmlLogger(args[0], args[1], args[2]);

            for (int i = 3; i < args.Length; i++)
            {
                logger.Write(args[i]);
            }

            try
            {
                int.Parse(args[3]);
            }
            catch (FormatException e)
            {
                logger.WriteError(new LogEntry { Title = "Message is not a number", Type = e.GetType().Name, Module = "Example", Method = "Main", Message = e.Message });
            }

            logger.Enabled = false;

            logger.Write("written while logging is off");

            Console.WriteLine(File.ReadAllText(logger.LogFile));

            return 0;
        }
    }
}
