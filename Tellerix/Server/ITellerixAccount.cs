/*
 * Account record made of the shared record contract plus a settable AccountName.
 */
using System;
using Tellerix.Common;

namespace Tellerix.Server
{
    public interface ITellerixAccount : ITellerixRecord, IFieldValueStore, IFormattable
    {
        #region account specific properties

        string AccountName { get; set; }

        #endregion
    }
}
