// Stand-in for Visual Studio's error list (the SVsErrorList service): task providers register with it
// through the Shell.Interop task list interfaces; it lists their tasks in an "Error List" tool window
// and navigates to a task when its row is double-clicked.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;

namespace HostStandIn
{
    internal sealed class ErrorListObject : ComObject
    {
        private readonly Host host;
        private readonly Dictionary<uint, IVsTaskProvider> providers = new Dictionary<uint, IVsTaskProvider>();
        private readonly ListView list = new ListView { View = View.Details, FullRowSelect = true };
        private WindowObject window;

        internal readonly List<IVsTaskItem> Tasks = new List<IVsTaskItem>();

        internal ErrorListObject(Host host)
            : base(typeof(IVsTaskList), typeof(IVsErrorList))
        {
            this.host = host;
            list.Columns.Add("Description", 420);
            list.Columns.Add("File", 240);
            list.Columns.Add("Line", 50);
            list.Columns.Add("Column", 60);
            list.DoubleClick += delegate
            {
                if (list.SelectedIndices.Count > 0)
                    Tasks[list.SelectedIndices[0]].NavigateTo();
            };
        }

        public int RegisterTaskProvider(IVsTaskProvider provider, out uint cookie)
        {
            cookie = (uint)providers.Count + 1;
            providers[cookie] = provider;
            return 0;
        }

        /// <summary>Reads the tasks of every provider again.</summary>
        public int RefreshTasks(uint cookie)
        {
            Tasks.Clear();
            foreach (IVsTaskProvider provider in providers.Values)
            {
                IVsEnumTaskItems items;
                provider.EnumTaskItems(out items);
                IVsTaskItem[] item = new IVsTaskItem[1];
                uint[] fetched = new uint[1];
                while (items.Next(1, item, fetched) == 0 && fetched[0] == 1)
                    Tasks.Add(item[0]);
            }
            list.Items.Clear();
            foreach (IVsTaskItem task in Tasks)
            {
                string text, document;
                int line, column;
                task.get_Text(out text);
                task.Document(out document);
                task.Line(out line);
                task.Column(out column);
                list.Items.Add(new ListViewItem(new[] { text, document, line.ToString(), column.ToString() }));
            }
            return 0;
        }

        /// <summary>Shows the error list's tool window.</summary>
        public int BringToFront()
        {
            if (window == null)
            {
                window = new WindowObject(host, "Error List", null);
                window.Host(list);
                host.ToolWindowList.Add(window);
            }
            window.Visible = true;
            return 0;
        }

        /// <summary>The rows as the window shows them.</summary>
        internal IList<string> Rows
        {
            get { return list.Items.Cast<ListViewItem>().Select(i => string.Join(" | ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToList(); }
        }
    }
}
