/*
 * Error and trace logging, blocking or async. Errors take a level, logger name, message and stack
 * trace; traces take only a message.
 */
using System.Threading.Tasks;

namespace MobileTime_vNext.Services
{
    public interface ILoggingStore
    {
        Task WriteErrorAsync(string Level, string Logger, string Message, string StackTrace);

        void WriteError(string Level, string Logger, string Message, string StackTrace);

        Task WriteTraceAsync(string Level, string Logger, string Message);

        void WriteTrace(string Level, string Logger, string Message);

    }
}
