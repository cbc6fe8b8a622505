/*
 * Coarse object kinds, with Other for anything outside the six named ones.
 */
namespace ZalriLio.SharedSSMS.ObjectExplorer
{
	public enum GeneralSysObjectType
	{
		Table,
		View,
		Procedure,
		Constraint,
		Trigger,
		Function,
		Other
	}
}
