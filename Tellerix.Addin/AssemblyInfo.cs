using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tellerix.Tests")]
