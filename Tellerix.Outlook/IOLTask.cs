namespace Tellerix.Outlook
{
    using System;
    using Tellerix.Common;

    /// <summary>
    /// Outlook task record.
    /// </summary>
    public interface IOLTask : ITask, IOLRecord, IFormattable
    {
    }
}
