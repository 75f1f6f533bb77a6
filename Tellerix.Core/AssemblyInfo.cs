using System.Reflection;
using System.Runtime.CompilerServices;

// The database records this version as the schema version the product expects.
[assembly: AssemblyVersion("2.1.0.0")]

// The parts were separate assemblies that let the application see their internal types.
[assembly: InternalsVisibleTo("TellerixMsOl")]
[assembly: InternalsVisibleTo("Tellerix.Tests")]
