using System.Xml.Serialization;

namespace Tellerix.Common
{
    /// <summary>
    /// event types
    /// </summary>
    public enum EventType:int
    {
        /// <summary>
        /// none for non-recurring events
        /// </summary>
     [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1702",
    Justification = "It is more readable this way")]
        NonRecurring,

        /// <summary>
        /// master event
        /// </summary>
        PatternMaster,
        
        /// <summary>
        /// instance of a pattern
        /// </summary>
        PatternOccurrence
    }
}
