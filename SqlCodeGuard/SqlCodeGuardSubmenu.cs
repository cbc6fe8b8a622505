/*
 * An Object Explorer submenu titled from the SubMenuName resource. It groups the add-in's menu
 * items and appears only on nodes where at least one child item applies.
 */
using System;
using System.Text;
using ZalriLio.SIPFrameworkShared;
using SqlCodeGuard.Ecosystem;

/// <summary>
/// Submenu holding the add-in's Object Explorer menu items
/// </summary>
internal class SqlCodeGuardSubmenu : SubmenuSimpleOeMenuItemBase
{
    public SqlCodeGuardSubmenu(SimpleOeMenuItemBase[] menuitems)
        : base(menuitems)
    {
    }

    public override string ItemText
    {
        get { return ResHelper.GetString("SubMenuName"); }
    }

    public override bool AppliesTo(ObjectExplorerNodeDescriptorBase obNode)
    {
        return GetApplicableChildren(obNode).Length > 0;
    }
}
