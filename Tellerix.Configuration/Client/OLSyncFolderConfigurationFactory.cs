using Tellerix.Outlook;

namespace Tellerix.Configuration.Client {
}
