/*
 * Declares five enumerations and no behavior; members without explicit values are numbered from
 * zero in declaration order.
 */
namespace SolmeVan
{
	public enum rdoTaskStatus
	{
		olTaskNotStarted,
		olTaskInProgress,
		olTaskComplete,
		olTaskWaiting,
		olTaskDeferred,
	}
	public enum rdoTimePeriod
	{
		tpDay,
		tpWeek,
		tpMonth,
		tpYear,
	}
	/// <summary>
	/// The Guid attribute gives this enum a fixed interop identifier; its values come from member
	/// order, so reordering members changes them.
	/// </summary>
	[System.Runtime.InteropServices.Guid("E9C38C9E-6E8D-44DB-95CC-52670BBD54E6")]
	public enum rdoTrackingStatus
	{
		olTrackingNone,
		olTrackingDelivered,
		olTrackingNotDelivered,
		olTrackingNotRead,
		olTrackingRecallFailure,
		olTrackingRecallSuccess,
		olTrackingRead,
		olTrackingReplied,
	}
	/// <summary>
	/// Values are set explicitly and leave gaps, so each number stays fixed whatever the member
	/// order.
	/// </summary>
	public enum rdoUserPropertyType
	{
		olOutlookInternal = 0,
		olText = 1,
		olNumber = 3,
		olDateTime = 5,
		olYesNo = 6,
		olDuration = 7,
		olKeywords = 11,
		olPercent = 12,
		olCurrency = 14,
		olFormula = 18,
		olCombination = 19,
		olInteger = 20,
	}
	[System.Runtime.InteropServices.Guid("6256FFC9-99C6-44CB-86CE-FD6DC182C222")]
	public enum redDeleteFlags
	{
		dfSoftDelete,
		dfMoveToDeletedItems,
		dfHardDelete,
	}
}
