/*
 * Contact record that joins the shared record contract with IContact and adds a settable parent
 * AccountId and an IsPersonAccount flag.
 */
using System;
using Tellerix.Common;

namespace Tellerix.Server
{
    public interface ITellerixContact : ITellerixRecord, IFieldValueStore, IFormattable,IContact
    {
        #region contact specific properties

        TellerixRecordId AccountId { get; set; }
        
        bool IsPersonAccount { get; set;}

		  #endregion
    }
}
