using System.Runtime.CompilerServices;

// The parts were separate assemblies that let the application see their internal types.
[assembly: InternalsVisibleTo("TellerixMsOl")]
[assembly: InternalsVisibleTo("Tellerix.Tests")]
