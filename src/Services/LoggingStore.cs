/*
 * Error and trace lines for the logging method of the legacy service, with the signed-in user's
 * name. A line that cannot be sent goes to the debug output, as there is no other log to take it.
 */
using System;
using System.Threading.Tasks;

namespace MobileTime_vNext.Services
{
    public class LoggingStore : ILoggingStore
    {
        public async Task WriteErrorAsync(string Level, string Logger, string Message, string StackTrace)
        {
            await Write("Error", Level, Logger, Message, StackTrace);
        }

        public void WriteError(string Level, string Logger, string Message, string StackTrace)
        {
            Task.Run(() => WriteErrorAsync(Level, Logger, Message, StackTrace)).Wait();
        }

        public async Task WriteTraceAsync(string Level, string Logger, string Message)
        {
            await Write("Trace", Level, Logger, Message, "");
        }

        public void WriteTrace(string Level, string Logger, string Message)
        {
            Task.Run(() => WriteTraceAsync(Level, Logger, Message)).Wait();
        }

        async Task Write(string Kind, string Level, string Logger, string Message, string StackTrace)
        {
            try
            {
                await LegacyService.GetScalarAsync(LegacyService.Query("WriteLog", "UserName", App.UserName, "Kind", Kind, "Level", Level,
                    "Logger", Logger, "Message", Message, "StackTrace", StackTrace), "boolean");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(string.Format("{0} {1} {2}: {3} ({4})", Kind, Level, Logger, Message, ex.Message));
            }
        }
    }
}
