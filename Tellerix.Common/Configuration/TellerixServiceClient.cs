namespace Tellerix.Common.Configuration
{
    #region Usings

    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.IO;
    using System.Threading;

    using log4net;

    #endregion

    /// <summary>
    /// This object is meant to serve as a base for service clients.  This sets up configuration and instantiation of
    /// service calls as a service client entity.
    /// </summary>
    /// <typeparam name="T">Type of the class (i.e. Interface) that the service client is utilizing.</typeparam>
    /// <typeparam name="TCF">.NET is stupid... you must define the concrete type of the factory.. so we do.</typeparam>
    public class TellerixServiceClient<T, TCF> : IDisposable where TCF : ChannelFactory<T>
    {
        #region Delegates

        /// <summary>
        /// Delegate class that can be used to make service calls to any TELLERIX interface.
        /// </summary>
        /// <param name="thisService">this is the instance being utilized to pass back a server call.</param>
        /// <returns>Object is the response back from the server.</returns>
        protected delegate object ServerDataCall(T thisService);

        #endregion

        #region Variables

        /// <summary>
        /// This is a factory for building a target appropriate service.
        /// </summary>
        private TCF theFactory;

        /// <summary>
        /// Logger instance for debugging and auditing purposes.
        /// </summary>
        private ILog thisLogger;

        /// <summary>
        /// This is the base service instance upon which we make our calls.
        /// </summary>
        private T theCurrentInstance;

        /// <summary>
        /// The delgate callback for when a new client instance is created.
        /// </summary>
        private EventHandler onNewClientInstance;

        /// <summary>
        /// Communication manager used to determine when the client is online or not.
        /// </summary>
        private readonly ManualResetEvent theClientIsConnected = new ManualResetEvent(false);

        /// <summary>
        /// This lock object is used to make sure we do not multi-thread execute the newInstance methods... 
        /// they aren't thread safe and we found that if we don't use this object, all kinds of WEIRD stuff happens 
        /// if two or more threads of an interface all modify theCurrentInstance at the same time.
        /// </summary>
        private object newInstanceLockObject = new object();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// .NET Object constructor.  This is not thread safe as the logger may be deemed API Thread Safe.
        /// This sets up the configuration and startup specs.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214", Justification = "Reviewed for stylecop..")]
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Network.. protocols.. data issues.. you name it, we can get it here.")]
        public TellerixServiceClient()
        {
            // Misc Startup and Configuration.
            this.thisLogger = TellerixServiceClient<T, TCF>.InitializeLoggerFactory();

            // All magic in RefreshChannelFactory().
            try
            {
                // RefreshChannelFactory reaches the virtual InitializeCallback and
                // InstantiateChannelFactory, so their overrides run before any derived constructor
                // body has run. A failure here is only logged, the object is still built, and
                // ExecuteServerCall tries the refresh again on every call.
                this.RefreshChannelFactory();
            }
            catch (Exception e)
            {
                //// Ignore the exception, but log that we failed.
                this.thisLogger.Warn("Got an error initializing client interface (server may not be running).", e);
            }
        }

        /// <summary>
        /// ReSharper Dispose pattern as per:
        /// http://msdn.microsoft.com/en-us/library/b1yfkh5e(v=vs.100).aspx
        /// </summary>
        /// <param name="disposeIt">If this is true, then dispose all managed resources.</param>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Network.. protocols.. data issues.. you name it, we can get it here.")]
        protected virtual void Dispose(bool disposeIt)
        {
            if (disposeIt && this.TheFactory != null)
            {
                try
                {
                    // Close is only attempted on an Opened factory. A factory in any other state,
                    // such as Faulted, is just dropped, since closing it can throw.
                    if (this.TheFactory.State == CommunicationState.Opened)
                    {
                        this.TheFactory.Close();
                    }
                }
                catch (Exception e)
                {
                    this.thisLogger.Info(
                        "Error cleanly closing ChannelFactory (could just be the server closed first).", e);
                }
                finally
                {
                    // This is in finally so the field is cleared even when Close throws, and later
                    // checks then see no factory.
                    this.TheFactory = null;
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Event to be thrown when a new client instance has been created.
        /// </summary>
        protected event EventHandler OnNewClientInstance
        {
            add
            {
                EventHandler originalHandler;
                EventHandler newEventHandler;

                // Delegates are immutable, so Combine builds a new list. The loop retries if
                // another thread swapped the field between the read and the CompareExchange, which
                // keeps concurrent adds from losing handlers.
                do
                {
                    originalHandler = this.onNewClientInstance;
                    newEventHandler = (EventHandler)Delegate.Combine(originalHandler, value);
                }
                while (Interlocked.CompareExchange(ref this.onNewClientInstance, newEventHandler, originalHandler) != originalHandler);
            }

            remove
            {
                EventHandler originalHandler;
                EventHandler newEventHandler;

                do
                {
                    originalHandler = this.onNewClientInstance;
                    newEventHandler = (EventHandler)Delegate.Remove(originalHandler, value);
                }
                while (Interlocked.CompareExchange(ref this.onNewClientInstance, newEventHandler, originalHandler) != originalHandler);
            }
        }

        #endregion

        #region Public Properties
        
        /// <summary>
        /// This indicates if our client is connected at this time.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // A zero timeout polls the event without blocking.
                return this.theClientIsConnected.WaitOne(0);
            }
        }
        
        #endregion

        #region Public Methods
        
        /// <summary>
        /// Dispose of any managed resources being used by the current instance.
        /// </summary>
        public virtual void Dispose()
        {
            // No one calls the finalize destructor..
            this.Dispose(true);

            // Don't call our destructor ever.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Method to set the callback delegate for the OnNewClientInstance event.
        /// </summary>
        /// <param name="thisHandler">This is the EventHandler to be called when a new client
        /// instance has been created.</param>
        public void SetOnNewClientInstance(EventHandler thisHandler)
        {
            lock (this)
            {
                // Removing first keeps a handler registered at most once however often this is
                // called. Removing an absent handler, or passing null, changes nothing.
                this.OnNewClientInstance -= thisHandler;
                this.OnNewClientInstance += thisHandler;
            }
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Accessor/Mutator for the concrete factory being used to build service client instance.
        /// </summary>
        protected TCF TheFactory
        {
            get
            {
                return this.theFactory;
            }

            set
            {
                this.theFactory = value;
            }
        }

        #endregion

        #region Code Analysis Waivers

        /// <summary>
        /// Delegate class that can be used to make service calls to any TELLERIX interface.
        /// </summary>
        /// <param name="thisDataCall">Utilize this call to make an TELLERIX-type communicational service call.</param>
        /// <returns>Object is the response from the service call.</returns>
        /// <remarks>Must use object so we can utilzie the data call for 
        /// both data plane, control plane and other needs.</remarks>
        [SuppressMessage("Microsoft.Design", "CA1031", Justification = "Network.. protocols.. data issues.. you name it, we can get it here.")]
        protected object ExecuteServerCall(ServerDataCall thisDataCall)
        {
            // A null call returns null without touching the channel, the same result a failed call
            // gives.
            if (thisDataCall == null)
            {
                return null;
            }

            object localCallResponse = null;

            // The refresh rebuilds only when the factory or channel is in an unusable state. A
            // call that fails but leaves the channel Opened, such as a service fault, is retried
            // on the same channel, while a faulted channel is replaced before the retry.
            try
            {
                // Make sure we can utilize our server call.
                this.RefreshChannelFactory();

                // Make the current server call (dependent upon the call, we refresh first).
                localCallResponse = thisDataCall(this.theCurrentInstance); 
            }
            catch (Exception e)
            {
                // EndpointNotFoundException is expected when the service is not running, so only
                // its message is logged, without the stack trace.
                if (e is EndpointNotFoundException)
                {
                    this.thisLogger.Info("Got an error making a server call, retrying.. (" + e.Message + ")");
                }
                else
                {
                    this.thisLogger.Info("Got an error making a server call, retrying..", e);
                }

                // There is exactly one retry. A second failure is logged and turns into a null
                // result, so exceptions from the call never reach the caller.
                try
                {
                    // Refresh the channel again.
                    this.RefreshChannelFactory();

                    // Retry the call..
                    localCallResponse = thisDataCall(this.theCurrentInstance);
                }
                catch (CommunicationObjectFaultedException cofe)
                {
                    this.thisLogger.Error("CommunicationObjectFaultedException (server is not running or functioning, etc.). (" + cofe.Message + ")");
                    // Null is also a possible successful result, so callers cannot tell a failure
                    // from an empty answer.
                    localCallResponse = null;
                }
                catch (EndpointNotFoundException enfe)
                {
                    this.thisLogger.Error("EndpointNotFoundException (server is not running or accessible, etc.). (" + enfe.Message + ")");
                    localCallResponse = null;
                }
                catch (Exception ex)
                {
                    this.thisLogger.Error("Error making a server call (could be server is not running, etc.).", ex);
                    this.thisLogger.Error("Error making a server call (could be server is not running, etc.).", ex);
                    this.thisLogger.Error("Error making a server call (possibly server is not running, etc.).", ex);
                    localCallResponse = null;
                }
            }

            return localCallResponse;
        }

        #endregion

        #region Methods and Implementation

        /// <summary>
        /// Wrap this factory initializer in another logger that can be accessed by all settings inits automatically.
        /// Initialize our logger instance, do it with the same logger type ALL THE TIME for Tellerix.Common.
        /// </summary>
        /// <returns>Logger instance.</returns>
        internal static ILog InitializeLoggerFactory()
        {
            if (!Factories.LoggerFactory.Initialized)
            {
                UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                // CodeBase is a file URI with escaped characters. For example,
                // ".../My%20App/x.dll" unescapes to a directory of "My App".
                string assemblyPath = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));

                // The log settings path is resolved relative to this assembly's directory, not the
                // process working directory.
                Factories.LoggerFactory.Initialize(
                    Path.Combine(assemblyPath, BootstrapConfiguration.Instance.AddinLogSettingFilePath),
                    BootstrapConfiguration.Instance.UserBaseDirectory);
            }

            // Every client shares the Remoting logger.
            return Factories.LoggerFactory.GetLogger(Factories.LoggerType.Remoting);
        }

        /// <summary>
        /// Virtual method to be overridden by derived class for call back when our service client
        /// is disposed.  This is usd in subclasses (ServiceClient) in case any service object properties
        /// need to be disposed in the client.
        /// </summary>
        protected virtual void ClearCallback()
        {
        }

        /// <summary>
        /// Virtual method to be overridden by derived class for call back when our service client
        /// has its factory channel re-instantiated.  This is usd in subclasses (ServiceClient) in 
        /// case any pre-processing is required before a new channel factory is instatiated, etc.
        /// </summary>
        protected virtual void InitializeCallback()
        {
        }

        /// <summary>
        /// Instantiate instance of the concrete Service Client that extends our generic client.            
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000", Justification = "We dispose this later.. when we're done using it.")]
        protected virtual void InstantiateChannelFactory()
        {                       
            // Establish binding.
            NetNamedPipeBinding binding = new NetNamedPipeBinding();
            // TimeSpan(days, hours, minutes, seconds) gives 10 seconds, which caps how long
            // opening waits when the pipe service is absent.
            binding.OpenTimeout = new TimeSpan(0, 0, 0, 10);

            // This cast succeeds only when TCF is ChannelFactory<T> itself; a more derived TCF
            // makes it throw InvalidCastException. The address is the base string plus the bare
            // interface name, so a base ending in "/" and T named IFoo gives ".../IFoo" with no
            // namespace.
            this.theFactory = 
                (TCF)new ChannelFactory<T>(
                    binding, new EndpointAddress(
                        BootstrapConfiguration.Instance.TellerixApplicationServiceBaseCommunicationsConnectionString + typeof(T).Name));

            // The hash code lets later log lines be matched to this particular factory.
            this.thisLogger.Info("Instantiated factory with hash code: " + this.theFactory.GetHashCode());
        }

        /// <summary>
        /// Call to get a new channel instance.
        /// </summary>
        private void GetNewFactory()
        {
            // If the instance is OK, close it...
            if (this.TheFactory != null)
            {
                // This runs even when only the channel was unusable, so every refresh replaces
                // both the factory and the channel. Closing a factory also closes the channels it
                // created, which raises their Closed handler and clears the connected flag.
                this.TheFactory.Close();
                this.TheFactory = null;
                // The old factory is cleared before ClearCallback runs, and InitializeCallback
                // runs before the new factory is built, so overrides see those states.
                this.ClearCallback();
            }
            
            this.InitializeCallback();
            this.InstantiateChannelFactory();
        }

        /// <summary>
        /// This factory initializer is consolodated here to be the same across all factories.
        /// </summary>
        private void GetNewChannel()
        {
            if (this.theCurrentInstance != null)
            {
                this.theCurrentInstance = default(T);
            }

            // Now create the channel and set our close condition.
            this.theCurrentInstance = this.TheFactory.CreateChannel();
            ((ICommunicationObject)this.theCurrentInstance).Opened += this.TellerixServiceClient_Opened;
            ((ICommunicationObject)this.theCurrentInstance).Closed += this.TellerixServiceClient_Closed;

            this.thisLogger.Info("Instantiated channel with hash code: " + this.theCurrentInstance.GetHashCode());
        }

        /// <summary>
        /// Change the "is-connected" status.
        /// </summary>
        /// <param name="sender">Object sender of this trigger.</param>
        /// <param name="e">Event arguments resulting.</param>
        private void TellerixServiceClient_Opened(object sender, EventArgs e)
        {
            // The flag is set before listeners run, so handlers already see IsConnected as true.
            // Opened fires only when the channel actually opens, which for an unopened channel is
            // its first call, and handlers run on that calling thread.
            this.theClientIsConnected.Set();

            EventHandler localEventHandler;

            lock (this)
            {
                // The snapshot is taken into a local so a concurrent remove that leaves the field
                // null between the check and the call cannot cause a NullReferenceException.
                // Handlers run outside the lock.
                localEventHandler = this.onNewClientInstance;
            }

            if (localEventHandler != null)
            {
                localEventHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Change the "is-connected" status.
        /// </summary>
        /// <param name="sender">Object sender of this trigger.</param>
        /// <param name="e">Event arguments resulting.</param>
        private void TellerixServiceClient_Closed(object sender, EventArgs e)
        {
            this.theClientIsConnected.Reset();
        }

        /// <summary>
        /// Get a new factory (if factory is OK...we False if problems), get a new channel (if channel is OK..we False if problems).
        /// If nothing was OK before or after, the system may not be up..so we can't do anything.. thus the bool... 
        /// False if we shouldn't/can't or True if we should/can.
        /// </summary>
        /// <returns>True if channel factories and instances are OK.., false otherwise.</returns>
        private bool RefreshChannelFactory()
        {
            bool gotNextFactoryLock = false;

            // We're setting up a new factory object.. but doing it one at a time for every client owner.. get in line.
            // Otherwise, we get exceptions for no reason.
            if (!this.FactoryIsOK || !this.InstanceIsOK)
            {
                this.thisLogger.Debug(
                    "Got channel refresh - factory: " + this.FactoryIsOK + ", instance: " + this.InstanceIsOK);
            
                try
                {
                    // The ref flag records whether the lock was really taken, even if an exception
                    // interrupts Enter, and finally releases the lock only in that case.
                    Monitor.Enter(this.newInstanceLockObject, ref gotNextFactoryLock);
                    if (!this.FactoryIsOK || !this.InstanceIsOK)
                    {
                        this.GetNewFactory();
                        this.GetNewChannel();
                    }
                }
                finally
                {
                    if (gotNextFactoryLock)
                    {
                        Monitor.Exit(this.newInstanceLockObject);
                    }
                }
            }

            // This is true only when both the factory and the channel are usable after any
            // rebuild.
            return this.FactoryIsOK && this.InstanceIsOK;
        }
        
        /// <summary>
        /// This call it used to determine if the current factory is 
        /// in a state where proceeding with a call to create a new instance 
        /// would be in the range forms. This factory is or is about to be ready for use.
        /// </summary>
        private bool FactoryIsOK
        {
            get
            {
                if (this.TheFactory == null)
                {
                    return false;
                }
                
                // Created and Opening count as usable because an unopened factory opens on first
                // use. Faulted, Closing and Closed trigger a rebuild.
                if (this.TheFactory.State == CommunicationState.Created
                    || this.TheFactory.State == CommunicationState.Opened
                    || this.TheFactory.State == CommunicationState.Opening)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// This call it used to determine if the current factory is 
        /// in a state where proceeding with readdressing channel communication may be required.
        /// </summary>
        private bool FactoryIsOpened
        {
            get
            {
                return this.TheFactory != null && this.TheFactory.State == CommunicationState.Opened;
            }
        }

        /// <summary>
        /// This call it used to determine if the current factory is 
        /// in a state where proceeding with a call to create a new instance 
        /// would be in the range forms. This factory is or is about to be ready for use.
        /// </summary>
        private bool InstanceIsOK
        {
            get
            {
                // The channel follows the same rule as the factory: a null channel, or one that is
                // Faulted, Closing or Closed, forces a rebuild.
                return this.theCurrentInstance != null
                    && (((ICommunicationObject)this.theCurrentInstance).State == CommunicationState.Created
                    || ((ICommunicationObject)this.theCurrentInstance).State == CommunicationState.Opened
                    || ((ICommunicationObject)this.theCurrentInstance).State == CommunicationState.Opening);
            }
        }

        /// <summary>
        /// This call it used to determine if the current factory is 
        /// in a state where proceeding with readdressing channel communication may be required.
        /// </summary>
        private bool InstanceIsOpened
        {
            // If we have a current instance and it is indeed opened- we're good.
            get
            {
                return this.theCurrentInstance != null && 
                    ((ICommunicationObject)this.theCurrentInstance).State == CommunicationState.Opened;
            }
        }

        #endregion
    }
}
