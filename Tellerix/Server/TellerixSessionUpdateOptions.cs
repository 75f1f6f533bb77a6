/*
 * Carries two optional DateTime values; either may be left null.
 */
using System;

namespace Tellerix.Server
{
    public class TellerixSessionUpdateOptions
    {
        public DateTime? ModifiedSince { get; set; }
        public DateTime? ModifiedBefore { get; set; }
    }
}
