using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Example;
using Xunit;

// The runs share the console, the abortion state and the temporary folder
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GenericUnits.Tests
{
    /// <summary>
    /// Runs the example program's Main on its own thread with the given standard input, reading its standard output
    /// </summary>
    sealed class ProgramRun : TextWriter
    {
        private readonly StringBuilder Output = new StringBuilder();
        /// <summary>
        /// Captured before being replaced, so Dispose can put back the real console.
        /// </summary>
        private readonly TextWriter OriginalOut = Console.Out;
        private readonly TextReader OriginalIn = Console.In;
        private readonly Thread MainThread;

        public ProgramRun(string input, params string[] args)
        {
            // The console is replaced for the whole process, which is why runs cannot go in
            // parallel.
            Console.SetOut(this);
            Console.SetIn(new StringReader(input));
            // Otherwise a Ctrl+C pressed in an earlier run would end this one at once.
            GenericDefaultEntryPoint.ResetAbortionState();
            MainThread = new Thread(() =>
            {
                try { Program.Main(args); }
                catch (Exception _Except) { Write("Crashed: " + _Except); }    // In the output, and not the end of the test runner
            });
            MainThread.Start();
        }

        public bool Running { get { return MainThread.IsAlive; } }

        public override Encoding Encoding { get { return OriginalOut.Encoding; } }

        /// <summary>
        /// Only the program's thread writes in the output, a line at a time; the test runner's lines go on to the console
        /// </summary>
        public override void Write(char[] buffer, int index, int count)
        {
            // TextWriter sends whole strings through this overload, so one thread check covers
            // them.
            if (Thread.CurrentThread == MainThread)
                lock (Output) { Output.Append(buffer, index, count); }
            else
                OriginalOut.Write(buffer, index, count);
        }

        /// <summary>
        /// TextWriter's own Write(char) does nothing, so single characters are routed through the
        /// same check.
        /// </summary>
        public override void Write(char value)
        {
            Write(new char[] { value }, 0, 1);
        }

        /// <summary>
        /// The output once it holds the given text, or once Main has returned
        /// </summary>
        public string WaitFor(string text)
        {
            // After a minute the output so far is returned, so a hung program fails its test
            // instead of blocking the run.
            DateTime _Limit = DateTime.Now.AddMinutes(1);
            while (true)
            {
                // Read before the output, so text written just before Main returned is still in
                // the snapshot.
                bool _Ended = !Running;
                string _Output;
                lock (Output) { _Output = Output.ToString(); }
                if (_Output.Contains(text) || _Ended || DateTime.Now > _Limit)
                    return _Output;
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Ctrl+C as the console raises it; true if the process is kept alive and Main then returns
        /// </summary>
        public bool PressCtrlC()
        {
            // ConsoleCancelEventArgs has no public constructor.
            ConsoleCancelEventArgs _Args = (ConsoleCancelEventArgs)Activator.CreateInstance(typeof(ConsoleCancelEventArgs), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { ConsoleSpecialKey.ControlC }, null);
            GenericDefaultEntryPoint.ConsoleClosingEvent(null, _Args);
            // Cancel set means the handler keeps the process alive. Main must then return within 5
            // seconds.
            return _Args.Cancel && MainThread.Join(5000);
        }

        protected override void Dispose(bool disposing)
        {
            // This ends a program still waiting, before the real console is put back under its
            // thread.
            PressCtrlC();
            Console.SetOut(OriginalOut);
            Console.SetIn(OriginalIn);
        }
    }
}
