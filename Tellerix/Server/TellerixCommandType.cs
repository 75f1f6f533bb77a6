/*
 * Command kinds with explicit values 0 to 4, so the numbers stay fixed even if members are
 * reordered.
 */
namespace Tellerix.Server
{
	public enum TellerixCommandType
	{
		Create = 0,
		Delete = 1,
		Match = 2,
		Update = 3,
		UpdateExceptions = 4,
	}
}
