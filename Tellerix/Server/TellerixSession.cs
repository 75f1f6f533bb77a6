using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Security.Permissions;
using System.Text;
using Tellerix.Server.Partner;
using Tellerix.Server.Properties;
using Tellerix.Util.Common;

namespace Tellerix.Server
{
    #region TellerixApplyingLandanorCommandEventArgs

    /// <summary>
    /// Event arguments for the event called when Salesforce is connected, but the Landanor commands are not yet applied.
    /// </summary>
    public class TellerixSessionApplyingLandanorCommandEventArgs : EventArgs
    {
        private ICollection<TellerixCommand> commands;

        /// <summary>
        /// Create a TellerixSessionApplyingLandanorCommand event arguments object.
        /// </summary>
        /// <param name="commands">Collection of input data.</param>
        public TellerixSessionApplyingLandanorCommandEventArgs( ICollection<TellerixCommand> commands )
        {
            // A null or empty command collection is rejected here, so handlers of the applying
            // event can assume there is at least one command.
            ErrorCheck.NotNull( commands, "commands" );
            ErrorCheck.NotEmpty( commands, "commands" );
            this.commands = commands;
        }

        /// <summary>
        /// Commands to be executed
        /// </summary>
        public ICollection<TellerixCommand> Commands
        {
            get { return commands; }
        }
    }
    #endregion

    #region TellerixAppliedLandanorCommandEventArgs

    /// <summary>
    /// Event arguments for the event called when Salesforce is connected after the Landanor commands are executed.
    /// </summary>
    public class TellerixSessionAppliedLandanorCommandEventArgs : EventArgs
    {
        private ICollection<TellerixCommand> commands;
        private TellerixCommandResult[] commandResult;

        /// <summary>
        /// Create a TellerixSessionAppliedLandanorCommand event arguments object.
        /// </summary>
        /// <param name="commands">Collection of input data.</param>
        /// <param name="commandResult">Collection of command results.</param>
        public TellerixSessionAppliedLandanorCommandEventArgs( ICollection<TellerixCommand> commands,
                                                      TellerixCommandResult[] commandResult )
        {
            // Unlike the applying arguments, nothing is validated here, so Commands and
            // CommandResults may be null or empty and may differ in length.
            this.commands = commands;
            // The array is stored and returned by reference, so a handler that changes an element
            // changes what every other handler of this event sees.
            this.commandResult = commandResult;
        }

        /// <summary>
        /// Command results.
        /// </summary>
        [SuppressMessage( "Microsoft.Performance", "CA1819", Justification = "This matches the Command return type." )]
        public TellerixCommandResult[] CommandResults
        {
            get { return commandResult; }
        }

        /// <summary>
        /// Commands executed.
        /// </summary>
        public ICollection<TellerixCommand> Commands
        {
            get { return commands; }
        }
    }
    #endregion

    #region TellerixSessionEventMatchEventArgs

    /// <summary>
    /// Event arguments for the event called when TellerixSession would call match.
    /// </summary>
    public class TellerixSessionEventMatchEventArgs : EventArgs
    {
        private readonly ICollection<ITellerixRecord> records;

        /// <summary>
        /// Create event arguments for TellerixSession Match
        /// </summary>
        /// <param name="records">A collection of records.</param>
        public TellerixSessionEventMatchEventArgs( ICollection<ITellerixRecord> records )
        {
            // The records must be non-null and non-empty, so Match handlers always get at least
            // one record.
            ErrorCheck.NotNull( records, "records" );
            ErrorCheck.NotEmpty( records, "records" );
            this.records = records;
        }

        /// <summary>
        /// Gets the collection of records to match.
        /// </summary>
        /// <value>A collection of records.</value>
        [SuppressMessage( "Microsoft.Performance", "CA1819", Justification = "This matches the Match return type." )]
        public ICollection<ITellerixRecord> Records
        {
            get { return records; }
        }
    }
    #endregion

    #region TellerixSessionEventMatchReturnEventArgs

    /// <summary>
    /// Event arguments for the event called after TellerixSession returns with a match.
    /// </summary>
    public class TellerixSessionEventMatchReturnedEventArgs : EventArgs
    {
        /// <summary>
        /// The results are held as object[] with no check, so they may be null and their element
        /// types are up to the caller.
        /// </summary>
        private object[] matchResults;

        /// <summary>
        /// Create event arguments for TellerixSession Match
        /// </summary>
        /// <param name="matchResults"></param>
        public TellerixSessionEventMatchReturnedEventArgs( object[] matchResults )
        {
            this.matchResults = matchResults;
        }

        /// <summary>
        /// Gets the results of the match operation call.
        /// </summary>
        /// <value>Match results.</value>
        [SuppressMessage( "Microsoft.Performance", "CA1819", Justification = "This matches the event match return type." )]
        public object[] MatchResults
        {
            get { return matchResults; }
        }
    }
    #endregion

    /// <summary>
    /// Represents Salesforce Server Exception
    /// </summary>
    [Serializable]
    public class TellerixServerException : TellerixSessionException
    {
        /// <summary>
        /// UNKNOWN_EXCEPTION is the value for every constructor that takes no code, including the
        /// default one.
        /// </summary>
        private readonly ExceptionCode exceptionCode = ExceptionCode.UNKNOWN_EXCEPTION;

        /// <summary>
        /// Constructs a new instance of TellerixServerException.
        /// </summary>
        /// <i>
        /// Caution: The default constructor does not create a meaningful TellerixServerException.
        /// So, it is recommended not to use the default constructor.
        /// </i>
        public TellerixServerException()
        {
        }

        /// <summary>
        /// Constructs a new instance of TellerixServerException with the message.
        /// </summary>
        /// <param name="message">The description of the exception.</param>
        public TellerixServerException( String message )
            : base( message )
        {
        }

        /// <summary>
        /// Constructs a new instance of TellerixServerException with the message.
        /// </summary>
        /// <param name="message">The description of the exception.</param>
        /// <param name="innerException">Inner Exception.</param>
        public TellerixServerException( String message, Exception innerException )
            : base( message, innerException )
        {
        }

        /// <summary>
        /// Constructs a new instance of TellerixServerException from faultcode.
        /// </summary>
        /// <param name="exceptionCode">Exception code</param>
        public TellerixServerException( ExceptionCode exceptionCode )
            : base( ExceptionMessageHelper.MessageFormat( Resource.ExceptionCodeExceptionMessageFormat, exceptionCode ) )
        {
            // The message comes from the code through ExceptionCodeExceptionMessageFormat, so this
            // constructor needs no separate message text.
            this.exceptionCode = exceptionCode;
        }

        /// <summary>
        /// Constructs a new instance of TellerixServerException from faultcode.
        /// </summary>
        /// <param name="message">The description of the exception.</param>
        /// <param name="exceptionCode">Exception code</param>
        public TellerixServerException( String message, ExceptionCode exceptionCode )
            : base( message )
        {
            this.exceptionCode = exceptionCode;
        }

        /// <summary>
        /// Constructs a new instance of TellerixServerException with the message.
        /// </summary>
        /// <param name="message">The description of the exception.</param>
        /// <param name="innerException">Inner Exception.</param>
        /// <param name="exceptionCode">Exception code</param>
        public TellerixServerException( String message, Exception innerException, ExceptionCode exceptionCode )
            : base( message, innerException )
        {
            this.exceptionCode = exceptionCode;
        }

        /// <summary>
        /// Constructs a new instance of TellerixServerException with serialized data.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Context.</param>
        protected TellerixServerException( System.Runtime.Serialization.SerializationInfo info,
                                        System.Runtime.Serialization.StreamingContext context )
            : base( info, context )
        {
            // The code is read back as UInt32, so it has to be stored in a form that reads as
            // UInt32; GetObjectData adds the enum itself under the same "exceptionCode" key.
            exceptionCode = (ExceptionCode) info.GetUInt32( "exceptionCode" );
        }

        /// <summary>
        /// Exception code.
        /// </summary>
        public ExceptionCode ExceptionCode
        {
            get { return exceptionCode; }
        }

        /// <inheritdoc cref="System.Runtime.Serialization.ISerializable"/>
        [SecurityPermission( SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter )]
        public override void GetObjectData( System.Runtime.Serialization.SerializationInfo info,
                                            System.Runtime.Serialization.StreamingContext context )
        {
            // The base data is written first so that the deserializing constructor, which calls
            // the base constructor and then reads "exceptionCode", finds both parts.
            base.GetObjectData( info, context );
            info.AddValue( "exceptionCode", exceptionCode );
        }

        /// <inheritdoc cref="System.Object.ToString"/>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // The formatted code is put ahead of the base text. With the code constructor this
            // means the code appears twice, because the base message already holds the same
            // formatted text.
            builder.AppendFormat( Resource.ExceptionCodeExceptionMessageFormat, exceptionCode );
            builder.Append( " " );
            builder.Append( base.ToString() );
            return builder.ToString();
        }
    }
}
