/*
 * Appends timestamped lines to a fixed text file when the type is first used, when an instance is
 * built and when Execute runs, and Execute also returns a message with the same kind of timestamp.
 * Each write opens the file for appending, so lines pile up across runs, and any failure is
 * swallowed.
 */
using System;

namespace ImageStoreNET.Scheduler
{
    public class IVScheduleJobTester
    {
        /// <summary>
        /// Local time to the minute in 24-hour form, so two calls within the same minute give the
        /// same text.
        /// </summary>
        public static string NowDateString { get { return DateTime.Now.ToString("yyyy-MM-dd HH:mm"); } }

        public IVScheduleJobTester()
        {
            try
            {
                System.IO.FileInfo f = new System.IO.FileInfo(@"C:\scheduleJobTestDebug.txt");
                System.IO.StreamWriter s = f.AppendText();
                s.WriteLine("Regular constructor was run " + NowDateString);
                s.Flush();
                s.Close();
                s = null;
            }
            catch { }
        }

        /// <summary>
        /// The runtime runs this once, before the first instance or static member is used, so its
        /// line comes ahead of the ones written by the other members.
        /// </summary>
        static IVScheduleJobTester()
        {
            try
            {
                System.IO.FileInfo f = new System.IO.FileInfo(@"C:\scheduleJobTestDebug.txt");
                System.IO.StreamWriter s = f.AppendText();
                s.WriteLine("Regular constructor was run " + NowDateString);
                s.Flush();
                s.Close();
                s = null;
            }
            catch { }
        }

        public static string Execute()
        {
            try
            {
                System.IO.FileInfo f = new System.IO.FileInfo(@"C:\scheduleJobTestDebug.txt");
                System.IO.StreamWriter s = f.AppendText();
                s.WriteLine("Job was run " + NowDateString);
                s.Flush();
                s.Close();
                s = null;
            }
            catch { }

            // The clock is read again here, so if the minute rolls over after the write, this text
            // can differ from the logged line.
            return "Job was run on " + NowDateString;
        }
    }
}
