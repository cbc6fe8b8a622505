namespace ZalriLio.SharedSSMS.ObjectExplorer
{
	public enum GeneralSysObjectType
	{
		/// <summary>
		/// A coarse grouping with Other as the fallback for anything unmatched.
		/// </summary>
		Table,
		View,
		Procedure,
		Constraint,
		Trigger,
		Function,
		Other
	}
}
