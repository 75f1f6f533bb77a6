/*
 * Caches SObjectMetadata by entity type, along with the email client configuration. Entries are
 * written only by two handlers that the constructor subscribes to session events, and Clear can
 * empty both. The getters read under cacheLock. On a miss they ask the session directly and do not
 * store the answer themselves, so the answer reaches the cache only through the handlers. The lock
 * guards just the in-memory reads and writes and is not held during session calls.
 */
using System;
using System.Collections.Generic;

using ErrorCheck = Tellerix.Util.Common.ErrorCheck;


namespace Tellerix.Server
{
    public class TellerixSessionLogOffEventArgs : EventArgs
    {
    }

    /// <summary>MetaData cache where metadata objects
    /// are automagically updated when accessed.</summary>
    public class TellerixSessionCache : ITellerixSessionCache
    {
        public TellerixSessionCache(ITellerixSession tellerixSession)
        {
            ErrorCheck.NotNull(tellerixSession, "tellerixSession");

            this.tellerixSession = tellerixSession;

            // Both event handlers write under cacheLock, and apart from Clear they are the only
            // writers of the cache.
            this.tellerixSession.MetadataReturnedEvent += TellerixSessionMetadataReturnedEventHandler;
            this.tellerixSession.DescribeMobileReturnedEvent += DescribeMobileReturnedEventHandler;
        }

        public SObjectMetadata GetSObjectMetadata(TellerixEntityType type)
        {
            SObjectMetadata sObjectMetadata;
            lock (cacheLock)
            {
                // On a miss TryGetValue sets sObjectMetadata to null, and the check below relies
                // on that.
                metaDataCache.TryGetValue(type, out sObjectMetadata);
            }
            if (sObjectMetadata == null)
            {
                // This call runs outside the lock, so a slow server round trip does not block
                // other threads. Two threads that miss at the same time will each call the
                // session.
                sObjectMetadata = tellerixSession.GetSObjectMetadata(type);
            }
            return sObjectMetadata;
        }

        public Configuration.Server.IEmailClientConfiguration GetEmailClientConfiguration()
        {
            Configuration.Server.IEmailClientConfiguration sObjectMetadata;
            lock (cacheLock)
            {
                sObjectMetadata = emailClientConfiguration;
            }
            if (sObjectMetadata == null)
            {
                // On a miss this fetches the whole describe-mobile data from the session and
                // returns only its ClientConfiguration.
                sObjectMetadata = tellerixSession.GetDescribeMobileData().ClientConfiguration;
            }
            return sObjectMetadata;
        }

        public void Clear()
        {
            lock (cacheLock)
            {
                metaDataCache.Clear();
                // Resetting to null sends the next GetEmailClientConfiguration call back to the
                // session.
                emailClientConfiguration = null;
            }
        }

        private void TellerixSessionMetadataReturnedEventHandler(object sender, TellerixSessionMetadataReturnedEventArgs args)
        {
            ErrorCheck.NotNull(args, "args");
            ErrorCheck.NotNull(args.Metadata, "args.Metadata");

            lock (cacheLock)
            {
                foreach (var metadata in args.Metadata)
                {
                    // A later event for the same Name replaces the earlier entry. Key equality
                    // depends on TellerixEntityType.
                    metaDataCache[metadata.Name] = metadata;
                }
            }
        }

        private void DescribeMobileReturnedEventHandler(object sender, TellerixSessionDescribeMobileReturnedEventArgs args)
        {
            ErrorCheck.NotNull(args, "args");
            ErrorCheck.NotNull(args.DescribeMobileData, "args.DescribeMobileData");
            lock (cacheLock)
            {
                // A null SObjectMetadata list is skipped, but the configuration below is still
                // replaced, even when it is null.
                if (args.DescribeMobileData.SObjectMetadata != null)
                {
                    foreach (var metadata in args.DescribeMobileData.SObjectMetadata)
                    {
                        metaDataCache[metadata.Name] = metadata;
                    }
                }
                emailClientConfiguration = args.DescribeMobileData.ClientConfiguration;
            }
        }

        private readonly ITellerixSession tellerixSession;
        private readonly IDictionary<TellerixEntityType, SObjectMetadata> metaDataCache = new Dictionary<TellerixEntityType, SObjectMetadata>();
        private Configuration.Server.IEmailClientConfiguration emailClientConfiguration;

        private object cacheLock = new object();
    }
}
