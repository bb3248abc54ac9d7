/*
 * Writes timestamped INFO or ERROR lines to standard output as time, level, location and message,
 * so redirecting Console.Out captures them.
 */
using System;

namespace RENMEVIA
{
    public class LOG
    {
        public void Info(string location, string message)
        {
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " INFO " + location + " " + message);
        }

        public void Error(string location, string message)
        {
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ERROR " + location + " " + message);
        }
    }
}
