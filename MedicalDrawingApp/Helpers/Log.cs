/*
 * Appends a crash report for an exception and each of its inner exceptions, outermost first, to a
 * log file named with today's date.
 */
using System.IO;
using System.Text;

namespace MedicalDrawingApp.Helpers
{
    public static class Log
    {
        public static void Exception(System.Exception ex)
        {
            // The name is relative, so the file is written in the process's current directory, one
            // file per calendar day.
            string fileName = "Crash log " + System.DateTime.Now.ToString("yyyy-MM-dd") + ".log";
            StringBuilder sb = new StringBuilder();

            while (ex != null)
            {
                sb.AppendLine("Message: " + ex.Message);
                sb.AppendLine("Stack Trace: " + ex.StackTrace);
                sb.AppendLine("===================================");
                ex = ex.InnerException;
            }

            // AppendAllText keeps earlier crashes of the same day in the file.
            File.AppendAllText(fileName, sb.ToString());
        }
    }
}
