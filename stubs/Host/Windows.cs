// Stand-in for the host's windows (EnvDTE Window, LinkedWindows; EnvDTE80 Windows2): a tool window
// hosts the add-in's UserControl in a WinForms form, a tabbed frame moves its windows' controls into
// tabs of one form, and a document window is the document's tab in the host's main form. Forms are
// shown only when the host shows windows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE;
using EnvDTE80;

namespace HostStandIn
{
    /// <summary>DTE.Windows: creates tool windows and frames.</summary>
    internal sealed class WindowsObject : ComObject
    {
        private readonly Host host;

        internal WindowsObject(Host host)
            : base(typeof(Windows2), typeof(Windows))
        {
            this.host = host;
        }

        /// <summary>The main window, the tool windows and the documents' windows.</summary>
        public int Count
        {
            get { return 1 + host.ToolWindowList.Count + host.DocumentList.Open.Count; }
        }

        /// <summary>Creates the named control class from the assembly file and hosts it in a new tool window.</summary>
        public WindowObject CreateToolWindow2(AddInObject addIn, string assemblyPath, string className, string caption, string guidPosition, ref object controlObject)
        {
            Control control = (Control)Assembly.LoadFrom(assemblyPath).CreateInstance(className, false);
            if (control == null)
            {
                throw new ArgumentException(string.Format("No class {0} in {1}.", className, assemblyPath));
            }
            WindowObject window = new WindowObject(host, caption, null);
            window.Host(control);
            host.ToolWindowList.Add(window);
            controlObject = control;
            return window;
        }

        /// <summary>Puts two windows in one frame; only tabbed frames are made.</summary>
        public WindowObject CreateLinkedWindowFrame(WindowObject window1, WindowObject window2, vsLinkedWindowType link)
        {
            if (link != vsLinkedWindowType.vsLinkedWindowTypeTabbed)
            {
                throw new NotImplementedException("The host stand-in makes tabbed frames only.");
            }
            WindowObject frame = new WindowObject(host, window1.Caption, null);
            frame.LinkedWindows.Add(window1);
            frame.LinkedWindows.Add(window2);
            return frame;
        }
    }

    /// <summary>A tool window, a frame, a document window or the main window.</summary>
    internal sealed class WindowObject : ComObject
    {
        private readonly Host host;
        private string caption;
        private bool visible;
        private Form form;
        private TabControl tabs;
        private WindowObject frame;

        internal WindowObject(Host host, string caption, DocumentObject document)
            : base(typeof(Window))
        {
            this.host = host;
            this.caption = caption;
            Document = document;
            visible = document != null;
            LinkedWindows = new LinkedWindowsObject(this);
        }

        /// <summary>True for the host's main window (DTE.MainWindow).</summary>
        internal bool IsMain;

        /// <summary>The hosted control of a tool window (Window.Object).</summary>
        public Control Object { get; private set; }

        public DocumentObject Document { get; private set; }

        public DTE2 DTE
        {
            get { return host.Dte; }
        }

        public LinkedWindowsObject LinkedWindows { get; private set; }

        public bool Linkable { get; set; }

        public bool IsFloating { get; set; }

        public string Caption
        {
            get { return caption; }
            set
            {
                caption = value;
                if (form != null)
                {
                    form.Text = value;
                }
                if (Object != null && Object.Parent is TabPage)
                {
                    Object.Parent.Text = value;
                }
            }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                Show();
            }
        }

        public int Height
        {
            get { return Form().Height; }
            set { Form().Height = value; }
        }

        public int Width
        {
            get { return Form().Width; }
            set { Form().Width = value; }
        }

        public void Activate()
        {
            if (Document != null)
            {
                Document.Activate();
                return;
            }
            if (host.ShowWindows && visible)
            {
                Form().Activate();
            }
            if (Object != null && Object.Parent is TabPage)
            {
                ((TabControl)Object.Parent.Parent).SelectedTab = (TabPage)Object.Parent;
            }
        }

        public void SetFocus()
        {
            Activate();
            if (Object != null)
            {
                Object.Focus();
            }
        }

        /// <summary>Hosts a control in this window's form and creates its handle, so Invoke works at once.</summary>
        internal void Host(Control control)
        {
            Object = control;
            control.Dock = DockStyle.Fill;
            Form().Controls.Add(control);
            IntPtr handle = Form().Handle;
            handle = control.Handle;
        }

        /// <summary>Moves a window's control into a tab of this frame.</summary>
        internal void Link(WindowObject window)
        {
            if (tabs == null)
            {
                tabs = new TabControl { Dock = DockStyle.Fill };
                Form().Controls.Add(tabs);
            }
            TabPage page = new TabPage(window.Caption);
            page.Controls.Add(window.Object);
            tabs.TabPages.Add(page);
            window.frame = this;
            if (window.form != null)
            {
                window.form.Hide();
            }
            visible = true;
            Show();
        }

        /// <summary>Shows or hides the form this window lives in, if the host shows windows.</summary>
        internal void Show()
        {
            if (frame != null)
            {
                frame.visible = frame.LinkedWindows.Linked.Any(w => w.visible);
                frame.Show();
                return;
            }
            if (!host.ShowWindows)
            {
                return;
            }
            if (Document != null || IsMain)
            {
                host.ShowMainWindow();
                return;
            }
            if (visible)
            {
                Form().Show();
            }
            else if (form != null)
            {
                form.Hide();
            }
        }

        private Form Form()
        {
            if (frame != null)
            {
                return frame.Form();
            }
            if (Document != null || IsMain)
            {
                return host.MainForm();
            }
            if (form == null)
            {
                form = new Form
                {
                    Text = caption,
                    ShowInTaskbar = false,
                    StartPosition = FormStartPosition.Manual,
                    Location = new System.Drawing.Point(810, 40 * host.Forms.Count)
                };
                host.Forms.Add(form);
                form.FormClosing += delegate(object sender, FormClosingEventArgs e)
                {
                    if (e.CloseReason == CloseReason.UserClosing)
                    {
                        e.Cancel = true;
                        foreach (WindowObject window in LinkedWindows.Linked.Concat(new[] { this }))
                        {
                            window.visible = false;
                        }
                        form.Hide();
                    }
                };
            }
            return form;
        }
    }

    /// <summary>The windows linked into a frame or into the main window.</summary>
    internal sealed class LinkedWindowsObject : ComObject
    {
        private readonly WindowObject owner;

        internal readonly List<WindowObject> Linked = new List<WindowObject>();

        internal LinkedWindowsObject(WindowObject owner)
            : base(typeof(LinkedWindows))
        {
            this.owner = owner;
        }

        /// <summary>Links a window; a frame takes it into a tab, the main window just keeps it docked.</summary>
        public void Add(WindowObject window)
        {
            Linked.Add(window);
            if (owner.Document == null && window.Object != null && !owner.IsMain)
            {
                owner.Link(window);
            }
        }
    }
}
