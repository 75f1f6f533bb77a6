/*
 * Session cache reached through ITellerixSession.Cache, giving SObject metadata per entity type
 * and the email client configuration.
 */
using Tellerix.Configuration.Server;

namespace Tellerix.Server
{
    public interface ITellerixSessionCache
    {
        SObjectMetadata GetSObjectMetadata(TellerixEntityType type);
        IEmailClientConfiguration GetEmailClientConfiguration();
        void Clear();
    }
}
