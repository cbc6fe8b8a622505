// Stand-in for the main window of SSMS / Visual Studio: the menu bar built from the "MenuBar" command
// bar, a tab per open document showing its text and selection, and the status bar.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace HostStandIn
{
    /// <summary>The host's main window.</summary>
    internal sealed partial class MainForm : Form
    {
        private readonly Host host;
        private readonly MenuStrip menu = new MenuStrip();
        private readonly TabControl documents = new TabControl { Dock = DockStyle.Fill };
        private readonly ToolStripStatusLabel statusText = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        private readonly ToolStripProgressBar progress = new ToolStripProgressBar { Visible = false };
        private readonly Dictionary<DocumentObject, TabPage> pages = new Dictionary<DocumentObject, TabPage>();

        internal MainForm(Host host)
        {
            this.host = host;
            Text = "Host";
            StartPosition = FormStartPosition.Manual;
            Location = new Point(0, 0);
            Size = new Size(800, 500);
            StatusStrip status = new StatusStrip();
            status.Items.Add(statusText);
            status.Items.Add(progress);
            Controls.Add(documents);
            Controls.Add(menu);
            Controls.Add(status);
            MainMenuStrip = menu;
            KeyPreview = true;
            KeyDown += RunBoundCommand;
            documents.SelectedIndexChanged += delegate
            {
                DocumentObject document = pages.FirstOrDefault(p => p.Value == documents.SelectedTab).Key;
                if (document != null && document != host.ActiveDocumentObject)
                {
                    document.Activate();
                }
            };
            BuildMenu();
            ShowStatus();
        }

        /// <summary>One menu per popup of the menu bar; choosing an item runs its command.</summary>
        internal void BuildMenu()
        {
            menu.Items.Clear();
            foreach (CommandBarControlObject popup in host.Bars.get_Item("MenuBar").Controls.List.Where(c => c.CommandBar != null))
            {
                ToolStripMenuItem item = new ToolStripMenuItem(popup.Caption);
                // Only one level of menus is shown: a control that opens its own submenu in the
                // host still becomes a plain item here, and choosing it calls Execute.
                foreach (CommandBarControlObject control in popup.CommandBar.Controls.List)
                {
                    CommandBarControlObject chosen = control;
                    item.DropDownItems.Add(control.Caption, null, delegate
                    {
                        try
                        {
                            chosen.Execute();
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError(ex.ToString());
                        }
                    });
                }
                menu.Items.Add(item);
            }
            BuildToolBars();
            BuildEditorMenu();
        }

        internal void ShowStatus()
        {
            statusText.Text = host.Status.Text;
            Tuple<int, int> done = host.Status.Progressing;
            progress.Visible = done != null;
            if (done != null)
            {
                progress.Maximum = Math.Max(1, done.Item2);
                progress.Value = Math.Max(0, Math.Min(done.Item1, progress.Maximum));
            }
        }

        internal void AddDocument(DocumentObject document)
        {
            // The document text is read-only here, unlike the editor of SSMS or Visual Studio,
            // where the user types into the document; the text changes only through the document's
            // buffer, whose Changed event redraws it.
            TextBox view = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                WordWrap = false,
                HideSelection = false,
                ScrollBars = ScrollBars.Both,
                Dock = DockStyle.Fill,
                Font = new Font(FontFamily.GenericMonospace, 10)
            };
            UseEditorMenu(view);
            TabPage page = new TabPage(document.Name);
            page.Controls.Add(view);
            pages[document] = page;
            documents.TabPages.Add(page);
            document.Buffer.Changed += delegate { ShowText(document, view); };
            ShowText(document, view);
        }

        internal void SelectDocument(DocumentObject document)
        {
            documents.SelectedTab = pages[document];
        }

        internal void RemoveDocument(DocumentObject document)
        {
            documents.TabPages.Remove(pages[document]);
            pages.Remove(document);
        }

        /// <summary>Shows the document's text and selects what its TextSelection selects.</summary>
        private static void ShowText(DocumentObject document, TextBox view)
        {
            if (view.Text != document.Buffer.Text)
            {
                view.Text = document.Buffer.Text;
            }
            TextSelectionObject selection = document.TextDocument.Selection;
            int anchor = selection.AnchorPoint.Offset;
            int active = selection.ActivePoint.Offset;
            view.Select(Math.Min(anchor, active), Math.Abs(active - anchor));
            view.ScrollToCaret();
        }
    }
}
