using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("TellerixMsOl")]
[assembly: AssemblyProduct("Tellerix")]
[assembly: AssemblyCopyright("Copyright © Tellerix")]
[assembly: AssemblyVersion("2.1.0.0")]
[assembly: ComVisible(false)]
[assembly: InternalsVisibleTo("Tellerix.Tests")]
