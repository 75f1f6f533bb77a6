using System;

namespace Tellerix.Util.DB.Instrumentation
{
    /// <summary>Receives the events of database commands and connections (for logging).</summary>
    public interface IDataInstrumentationProvider
    {
        void FireCommandExecutedEvent(string command, DateTime time);
        void FireCommandFailedEvent(string command, string connectionString, Exception ex);
        void FireConnectionFailedEvent(string connectionString, Exception ex);
        void FireConnectionOpenedEvent();
    }
}
