/*
 * Builds a form in code that lists every catalogued issue with a checkbox: checked maps to
 * Warning, unchecked to Ignore. A code with no entry in the settings, or with any severity other
 * than Ignore, starts checked, so a severity such as Error is shown and returned as Warning. The
 * Severity column follows the checkboxes through the ItemChecked handler. Choices reads the
 * checkboxes each time it is enumerated, so it reflects their state at that moment.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SqlCodeGuard.Core
{
    /// <summary>
    /// Lists the issue codes of the catalogue; a checked code is reported (Warning), an unchecked
    /// one ignored.
    /// </summary>
    internal class SelectIssuesDialog : Form
    {
        private readonly ListView list = new ListView();

        public SelectIssuesDialog(SqlCodeGuardSettings settings, string label, bool showInTaskbar)
        {
            Text = string.IsNullOrEmpty(label) ? Constants.SQLCODEGUARD_MESSAGEBOX_TITLE : label;
            ShowInTaskbar = showInTaskbar;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(740, 320);
            MinimizeBox = false;
            MaximizeBox = false;

            list.Dock = DockStyle.Fill;
            list.View = View.Details;
            list.CheckBoxes = true;
            list.FullRowSelect = true;
            list.Columns.Add("Code", 70);
            list.Columns.Add("Issue", 380);
            list.Columns.Add("Category", 120);
            list.Columns.Add("Severity", 80);
            foreach (var description in SqlIssues.IssueList.Values)
            {
                IssueSeverityEnum severity;
                // The item's Name holds the code, so Choices can key its results by it.
                var item = new ListViewItem(new[] { description.Code, description.Title, description.Category, string.Empty }) { Name = description.Code, ToolTipText = description.Description };
                item.Checked = !settings.IssueSettings.TryGetValue(description.Code, out severity) || severity != IssueSeverityEnum.Ignore;
                // The ItemChecked handler is attached only after the items are filled, so the
                // starting severity text has to be set here.
                item.SubItems[3].Text = (item.Checked ? IssueSeverityEnum.Warning : IssueSeverityEnum.Ignore).ToString();
                list.Items.Add(item);
            }
            list.ItemChecked += (sender, e) => e.Item.SubItems[3].Text = (e.Item.Checked ? IssueSeverityEnum.Warning : IssueSeverityEnum.Ignore).ToString();

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Width = 80 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Width = 80 };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            // With right-to-left flow the first control added sits at the right edge, so Cancel is
            // rightmost and OK is to its left.
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;
            // Docking handles the last-added control first, so the button panel takes the bottom
            // strip and the list fills the rest.
            Controls.Add(list);
            Controls.Add(buttons);
        }

        /// <summary>
        /// The severity chosen for each code.
        /// </summary>
        public IEnumerable<KeyValuePair<string, IssueSeverityEnum>> Choices
        {
            get
            {
                foreach (ListViewItem item in list.Items)
                    yield return new KeyValuePair<string, IssueSeverityEnum>(item.Name, item.Checked ? IssueSeverityEnum.Warning : IssueSeverityEnum.Ignore);
            }
        }
    }
}
