using Tellerix.Configuration.Server;
using Tellerix.Util.Conversion;
using Tellerix.Util.ExceptionHandling;

namespace Tellerix.Configuration.Client
{
}
