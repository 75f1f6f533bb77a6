/*
 * Holds one advanced option as a name, a declared type and a value. Only the name is typed, as
 * AdvancedOptionType; type and value are plain strings, and reading them is left to the consumer.
 */
using System.Diagnostics.CodeAnalysis;

namespace Tellerix.Configuration.Server
	{
	public interface ITellerixAdvancedSetting
		{
		[SuppressMessage("Microsoft.Naming", "CA1709", Justification="Need to keep name same as Auto Generated Code.")]
		AdvancedOptionType name { get; }
		
		[SuppressMessage("Microsoft.Naming", "CA1709", Justification="Need to keep name same as Auto Generated Code.")]
		string type { get; }
		
		[SuppressMessage("Microsoft.Naming", "CA1709", Justification="Need to keep name same as Auto Generated Code.")]
		string value { get; }
		}
	}
