using System;
using System.IO;

namespace DramevioLib
{
    /// <summary>
    /// Run log written line by line in a text file
    /// </summary>
    public class Logger
    {
        private StreamWriter Writer;

        public Logger(string folder, string fileName)
        {
            Writer = new StreamWriter(new FileStream(Path.Combine(folder, fileName), FileMode.Append, FileAccess.Write, FileShare.ReadWrite));
            Writer.AutoFlush = true;
        }

        /// <summary>
        /// Write a line in the log file, it reaches the file at once
        /// </summary>
        /// <param name="message">The line to write</param>
        /// <param name="section">The part of the program which writes it</param>
        public void AppendLine(string message, string section)
        {
            Writer.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " [" + section + "] " + message);
        }

        public void CloseLogFile()
        {
            Writer.Close();
        }
    }
}
