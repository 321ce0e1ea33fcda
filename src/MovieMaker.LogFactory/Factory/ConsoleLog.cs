using MovieMaker.LogFactory.ITF;
using System;

namespace MovieMaker.LogFactory.Factory
{
    /// <summary>
    /// Writes each entry to the console's error stream, so a program's own output stays apart.
    /// </summary>
    public class ConsoleLog : ILog
    {
        public void Log(LogType type, string message, Exception ex)
        {
            Console.Error.WriteLine("[" + type + "] " + message + (ex == null ? string.Empty : " " + ex.Message));
        }
    }
}
