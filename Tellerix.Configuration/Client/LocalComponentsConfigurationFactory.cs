using Tellerix.Configuration.Server;

namespace Tellerix.Configuration.Client
{
}
