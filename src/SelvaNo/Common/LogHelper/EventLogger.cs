using System.Diagnostics;
using System.Linq;
using AlveLix.LogHelper;

namespace SelvaNo.Common.LogHelper
{
    /// <summary>
    /// <b>EventLogger</b> provides the class for logging
    /// to the Application Event Log.
    /// </summary>
    /// <remarks> 
    /// <para>
    /// This class should not be instantiated.  
    /// To log events, call the static method <see cref="EventLogger.Log"/>
    /// </para>
    /// <para>
    /// If log creation is failed, the event is logged
    /// to the text log instead.  See <see cref="TextLogger"/>
    /// for more detail.
    /// </para>
    /// </remarks>
    public sealed class EventLogger
    {
        /// <summary>
        /// Protect the constructor from being
        /// called from the outside world.
        /// </summary>
        private EventLogger() { }

        /// <summary>
        /// Logging an event to the event log.
        /// </summary>
        /// <param name="message">Event message to write</param>
        /// <param name="type">Event type</param>
        public static void Log(string message, EventLogEntryType type)
        {
            // Created before the try so the finally block can close it on every path.
            EventLog eventLog = new EventLog("Application");
            try
            {
                // Checking or creating the source can throw without sufficient rights. Any
                // exception here or from WriteEntry sends the message to the text log instead.
                if (!EventLog.SourceExists("PanSchema Application Services"))
                {
                    EventLog.CreateEventSource("PanSchema Application Services", "Application");
                }
                // WriteEntry needs a source, and it must match the name registered above.
                eventLog.Source = "PanSchema Application Services";
                eventLog.WriteEntry(message, type);
            }
            catch
            {
                TextLogger.WriteLog(message);
            }
            finally
            {
                eventLog.Close();
            }
        }
    }
}
