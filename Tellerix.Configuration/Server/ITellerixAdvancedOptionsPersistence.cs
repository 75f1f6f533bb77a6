using Tellerix.Common.Configuration;

namespace Tellerix.Configuration.Server
{
	/// <summary>
	/// Handles persisting ConfigurationTellerixAdvancedOptions to the database.
	/// </summary>
	internal interface ITellerixAdvancedOptionsPersistence
	{
		/// <summary>
		/// Gets the advanced option value as string.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <returns></returns>
		string GetAdvancedOptionValueAsString( AdvancedOptionType type );
	}
}
