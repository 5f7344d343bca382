using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Rendering
{
    /// <summary>
    /// Keeps the state of the first failed generation so it can be written into the crash report.
    /// </summary>
    class CrashHandler
    {


        [MethodImpl(MethodImplOptions.InternalCall)]
        public static extern void WriteCrashLog(String content, Exception ex);

        private static Exception lastException = null;

        public static string StageSummary = "";
        public static string BuildInfo = "";
        public static string Diagnostics = "";
        /// <summary>
        /// A large block is held in memory and freed just before the report is built, so building
        /// the report has memory to work with.
        /// </summary>
        private static object reserve = new Object[26214400];

        static MapGenerator failedGenerator = null;


        public static bool ReportCrash(Exception ex, MapGenerator propagateTo) {

            // Only the first exception records its generator and exits the process. Later callers,
            // and calls with a null exception, sleep forever.
            if (ex != null
                    && Interlocked.CompareExchange<Exception>(ref lastException, ex, null) == null)
            {
                failedGenerator = propagateTo;
                System.Environment.Exit(-1);
            }

            Thread.Sleep(-1);

            //Never reached ;
            return false;
        }

        public static void WriteReport() {

            if (failedGenerator != null)
            {
                // The reserve is released first, because building the labeled text and the ASCII
                // map allocates memory.
                reserve = null;
                StageSummary = string.Format("{0}:{1}:{2}", failedGenerator.Turn, failedGenerator.Tick(), failedGenerator.Seed());
                BuildInfo = failedGenerator.ToLabeledText();
                Diagnostics = failedGenerator.ToAsciiMap();
            }
        }

        public static void ReportIfCrashed() {

            if (lastException != null)
            {
                WriteReport();
            }
        }
    }

}
