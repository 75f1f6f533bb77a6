using System.Diagnostics.CodeAnalysis;
using Tellerix.Common;

namespace Tellerix.Server
{
  /// <summary>
  /// The Salesforce store the list of mobile-marked events under the object type
  /// MobileMarkedRecord. 
  /// </summary>
  /// <remarks>
  /// <para>
  /// While Salesforce uses MobileMarkedRecord as a container object for all the events that are
  /// marked as mobile, this class represents the type of the actual object container of the
  /// a single event marked as mobile. The client code using an instance of the Salesforce
  /// client will never instantiate an object of this type. It is used as DataObject type used
  /// by the SOAP IDataObjectAdapter implementation and for doing any helper functions required
  /// by the mobile infrastructure.
  /// </para>
  /// <para>
  /// At the moment this type is behavior-less but it provides the infrastructure to add more
  /// functionality in the future.
  /// </para>
  /// </remarks>
  public class TellerixMobileMarkedRecord : TellerixRecord
  {
    /// <summary>
    /// Field name constants.
    /// </summary>
    public const string FieldTargetObjectId = "TargetObjectId";
    
    /// <summary>
    /// Initializes a new instance of the <see cref="TellerixMobileMarkedRecord"/> class.
    /// Should not be called by the application code. This type is for types internal types
    /// and TELLERIX mobile services use.
    /// </summary>
    public TellerixMobileMarkedRecord() : base(TellerixEntityType.MobileMarkedRecord)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TellerixMobileMarkedRecord"/> class.
    /// Should not be called by the application code. This type is for types internal types
    /// and TELLERIX mobile services use.
    /// </summary>
    /// <param name="id">
    /// The unique identifier for this mobile marked record.
    /// </param>
    public TellerixMobileMarkedRecord(TellerixRecordId id) : base(id, TellerixEntityType.MobileMarkedRecord)
    {
    }

    /// <summary>
    /// Gets or sets the target object Id for this mobile.
    /// </summary>
    /// <value>The target object id.</value>
    public TellerixRecordId TargetObjectId
    {
      // Read and written as a record id, so the field must hold a valid id for the getter to
      // return one.
      get
      {
        return GetFieldAsTellerixRecordId(FieldTargetObjectId);
      }

      set
      {
        // A null value is passed straight through, since this setter does not check for null the
        // way the recurrence exception id setters do.
        SetFieldAsTellerixRecordId(FieldTargetObjectId, value);
      }
    }
  }
}
