namespace GenericUnits.Utils {
    using System;

    /// <summary>
    /// Class used to standardise outputs of the binary
    /// </summary>
    public class OutputFormatter {
        /// <summary>
        /// Output the progress indication using the standard format
        /// </summary>
        /// <param name="message">The message to output</param>
        /// <param name="progress">The amount of progress in % (byte), optionnal, 255 means no progress value</param>
        public static void OutputProgressIndication(String message = null, byte progress = 255) {
            // Format: PI:%message:%progresspercentage
            Console.WriteLine("PI:" + (message ?? "") + ":" + progress);
        }

        /// <summary>
        /// Output a fatal error, which is an error which should stop the process
        /// </summary>
        /// <param name="message">The error message</param>
        public static void OutputFatalError(String message) {
            // Format: FE:%message
            Console.WriteLine("FE:" + message);
        }

        /// <summary>
        /// Output an information, useful for non fatal errors or for logging purpose
        /// </summary>
        /// <param name="message">The information to output</param>
        public static void OutputInformation(String message) {
            // Format: I:%message
            Console.WriteLine("I:" + message);
        }

        /// <summary>
        /// Output an exception on multiple lines
        /// </summary>
        /// <param name="e">The exception to output</param>
        public static void OutputException(Exception e) {
            String[] lines = e.ToString().Split('\n');
            foreach(String line in lines) {
                OutputInformation(line);
            }
        }

        public static void OutputStringArray(String[] ar) {
            Console.WriteLine("SA:[");
            foreach(String seg in ar) {
                Console.WriteLine(seg);
            }
            Console.WriteLine("]");
        }

        public static void OutputMethodReturn(Object ret) { 
            if(ret is String[]) {
                OutputStringArray((String[])ret);
            } else {
                Console.WriteLine("RT:" + ret.ToString());
            }
        }

        public static void OutputLowlevelStep(String stepMessage) {
            Console.WriteLine("ST:" + stepMessage);
        }
    }
}
