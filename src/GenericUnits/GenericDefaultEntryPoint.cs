/*
 * Provides static helpers shared by the exporters' entry points: built-in command handling, a
 * process-wide abort flag set by Ctrl+C and polled by long loops, a console prompt for choosing a
 * device, and Windows-only crash handling settings. The abort flag is the only shared state;
 * ResetAbortionState clears it at the start of a run, and WaitUntilAbortRequest blocks until it is
 * set.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using GenericUnits.Utils;

namespace GenericUnits
{
    public class GenericDefaultEntryPoint
    {
        [DllImport("kernel32.dll")]
        private static extern FilterDelegate SetUnhandledExceptionFilter(FilterDelegate eventFilter);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int SetErrorMode(int wMode);

        public delegate bool FilterDelegate(Exception ex);
        /// <summary>
        /// Kept in a static field so the delegate handed to native code stays reachable; it reports
        /// emergency_exit and the exception message.
        /// </summary>
        private static FilterDelegate EmergencyExitFilter = (Exception ex) =>
        {
            OutputFormatter.OutputLowlevelStep("emergency_exit");
            OutputFormatter.OutputInformation( ex.Message );
            return true;
        };

        private static bool AbortRequested = false;
        public static void ConsoleClosingEvent(object sender, ConsoleCancelEventArgs e)
        {
            AbortRequested = true;
            // Cancelling keeps the process alive after Ctrl+C; the flag is what stops the loops
            // and releases WaitUntilAbortRequest.
            e.Cancel = true;
        }

        public static void HandleCTRLC()
        {
            Console.CancelKeyPress += ConsoleClosingEvent;
        }

        public static void NoCrashReportOnFailure()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) return;   // No crash report dialog off Windows
            SetUnhandledExceptionFilter(EmergencyExitFilter);
            // SetErrorMode returns the previous mode, so calling it with 0 reads the current
            // flags, which are then set again with bit value 2 added.
            SetErrorMode(SetErrorMode(0) | 2);
        }

        /// <summary>
        /// Copy the SiemensTIAOpennessCustomerID.xml file inside the executable folder if it not present
        /// </summary>
        public static bool EnsurePresenceOfCustomerIDFile()
        {
            // Looks for the customer ID file in the executable's folder and then in each parent,
            // copying it next to the executable when it is found higher up. The drive root is
            // never checked: for C:\a\b it tries C:\a\b and C:\a, then stops at C:\.
            string _ExecutableFolder = Path.GetDirectoryName( Assembly.GetEntryAssembly().Location );
            string _SearchInFolder = _ExecutableFolder;
            const string _FileToSearch = "SiemensTIAOpennessCustomerID.xml";

            do
            {
                string _PotentialFile = _SearchInFolder + Path.DirectorySeparatorChar + _FileToSearch;

                if( File.Exists( _PotentialFile ) )
                {
                    if( _ExecutableFolder.Equals( _SearchInFolder ) )
                        return true;

                    try
                    {
                        File.Copy( _PotentialFile, _ExecutableFolder + Path.DirectorySeparatorChar + _FileToSearch );
                        return true;
                    }
                    catch( Exception ) { return false; }
                }

                _SearchInFolder = Path.GetFullPath( _SearchInFolder + Path.DirectorySeparatorChar + ".." );
            } while( _SearchInFolder.Equals( Path.GetPathRoot( _ExecutableFolder ) ) == false );

            return false;
        }

        public static bool HandleDefaultArgs(string[] args, GenericCodeProcessor processor)
        {
            // Handle command "dramevio-TIA-Exporter opennessdir" to retrieve the Openness setup path
            if( args == null || args.Length != 1 )
                return false;

            // Only exact, case-sensitive matches count; any other single argument returns false,
            // and the caller takes it as a project path.
            if( args[0].Equals( "opennessdir" ) )
            {
                string path = processor.GetOpennessSetupFolder();
                // Null prints Not_Setup, while an empty string prints an empty line.
                Console.WriteLine( path == null ? "Not_Setup" : path );
                return true;
            }

            if (args[0].Equals("about"))
            {
                Console.WriteLine("(c) 2017-2018 Dramevio Automation Square, Import-Export tool");
                return true;
            }

            return false;
        }

        public static void ResetAbortionState()
        {
            AbortRequested = false;
        }

        public static bool IsAbortRequested()
        {
            return AbortRequested;
        }

        public static void WaitUntilAbortRequest()
        {
            // Polls every 20 ms with no timeout.
            while (!AbortRequested)
                Thread.Sleep(20);
        }
        

        /// <summary>
        /// Ask to human how to select an device among many and return the position of the selected device or -1 on cancel
        /// </summary>
        /// <param name="devices">Must not be null</param>
        protected static int ReadDeviceNumber(string[] devices)
        {
            OutputFormatter.OutputLowlevelStep("Project_Choice_Required");
            // Shows the device list; the user answers with a zero-based index on one line.
            OutputFormatter.OutputMethodReturn(devices);

            int _DeviceNumber = -1;
            // Loops until a valid index is read or an abort is requested, in which case -1 is
            // returned.
            while( IsAbortRequested() == false && _DeviceNumber == -1 )
            {
                string _DeviceNumberRead = Console.ReadLine();
                if( _DeviceNumberRead == null )
                    return -1;  // End of the input, cancel
                _DeviceNumberRead = _DeviceNumberRead.Trim();

                try
                {
                    // Non-numeric input throws here and is reported, then the list is shown again
                    // as for an out-of-range index.
                    _DeviceNumber = int.Parse( _DeviceNumberRead );
                    if( _DeviceNumber < 0 || _DeviceNumber >= devices.Length)
                    {
                        OutputFormatter.OutputInformation( "Invalid project selected, please try again" );
                        OutputFormatter.OutputMethodReturn( devices );
                        _DeviceNumber = -1;
                    }
                }
                catch( Exception _Except )
                {
                    OutputFormatter.OutputException( _Except );
                    OutputFormatter.OutputMethodReturn( devices );
                    _DeviceNumber = -1;
                }
            }

            return _DeviceNumber;
        }
    }
}
