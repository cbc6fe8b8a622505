// Stand-in for the error list provider of the Visual Studio 2010 SDK (ErrorListProvider, Task,
// TaskCategory): the tasks are handed to the host's error list (the SVsErrorList service) through the
// Shell.Interop task list interfaces, which the host enumerates and navigates.
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Shell
{
    /// <summary>
    /// Only BuildCompile is defined here, while the SDK's TaskCategory has further categories such
    /// as Comments and User.
    /// </summary>
    public enum TaskCategory
    {
        BuildCompile = VSTASKCATEGORY.CAT_BUILDCOMPILE
    }

    /// <summary>
    /// One line of the error list. Navigate is raised when the user goes to it.
    /// </summary>
    public class Task : IVsTaskItem
    {
        public TaskCategory Category { get; set; }
        public string Text { get; set; }
        public int Line { get; set; }
        public int Column { get; set; }
        public string Document { get; set; }

        public event EventHandler Navigate;

        int IVsTaskItem.get_Text(out string text) { text = Text; return 0; }
        int IVsTaskItem.Document(out string document) { document = Document; return 0; }
        int IVsTaskItem.Line(out int line) { line = Line; return 0; }
        int IVsTaskItem.Column(out int column) { column = Column; return 0; }
        int IVsTaskItem.Category(VSTASKCATEGORY[] category) { category[0] = (VSTASKCATEGORY)Category; return 0; }

        int IVsTaskItem.NavigateTo()
        {
            if (Navigate != null)
                Navigate(this, EventArgs.Empty);
            return 0;
        }

        int IVsTaskItem.get_Priority(VSTASKPRIORITY[] priority) { priority[0] = VSTASKPRIORITY.TP_NORMAL; return 0; }
        /// <summary>
        /// The priority is always normal, and setting it returns NotImplemented here, while the
        /// SDK's Task has a settable Priority property.
        /// </summary>
        int IVsTaskItem.put_Priority(VSTASKPRIORITY priority) { return NotImplemented; }
        int IVsTaskItem.SubcategoryIndex(out int index) { index = 0; return 0; }
        int IVsTaskItem.ImageListIndex(out int index) { index = 0; return 0; }
        int IVsTaskItem.get_Checked(out int isChecked) { isChecked = 0; return 0; }
        int IVsTaskItem.put_Checked(int isChecked) { return NotImplemented; }
        int IVsTaskItem.put_Text(string text) { return NotImplemented; }
        int IVsTaskItem.CanDelete(out int canDelete) { canDelete = 0; return 0; }
        int IVsTaskItem.IsReadOnly(VSTASKFIELD field, out int readOnly) { readOnly = 1; return 0; }
        int IVsTaskItem.HasHelp(out int hasHelp) { hasHelp = 0; return 0; }
        int IVsTaskItem.NavigateToHelp() { return NotImplemented; }
        int IVsTaskItem.OnFilterTask(int visible) { return 0; }
        int IVsTaskItem.OnDeleteTask() { return NotImplemented; }

        internal const int NotImplemented = unchecked((int)0x80004001);
    }

    /// <summary>
    /// Hands its tasks to the host's error list. While refresh is suspended, changes are not shown.
    /// </summary>
    public class ErrorListProvider : IVsTaskProvider
    {
        private readonly IServiceProvider provider;
        private IVsTaskList list;
        private uint cookie;
        private int suspended;

        public readonly TaskCollection Tasks;

        public ErrorListProvider(IServiceProvider provider)
        {
            this.provider = provider;
            Tasks = new TaskCollection(this);
        }

        private IVsTaskList List
        {
            get
            {
                if (list == null)
                {
                    list = provider.GetService(typeof(SVsErrorList)) as IVsTaskList;
                    if (list != null)
                        list.RegisterTaskProvider(this, out cookie);
                }
                return list;
            }
        }

        /// <summary>
        /// Brings the error list to the front.
        /// </summary>
        public void Show()
        {
            var errorList = List as IVsErrorList;
            if (errorList != null)
                errorList.BringToFront();
        }

        public void SuspendRefresh()
        {
            suspended++;
        }

        public void ResumeRefresh()
        {
            if (suspended > 0 && --suspended == 0)
                Refresh();
        }

        /// <summary>
        /// Refresh is internal here, so outside code cannot call it as it can call the SDK's public
        /// TaskProvider.Refresh; it is reached only through TaskCollection changes and
        /// ResumeRefresh.
        /// </summary>
        internal void Refresh()
        {
            if (suspended == 0 && List != null)
                List.RefreshTasks(cookie);
        }

        int IVsTaskProvider.EnumTaskItems(out IVsEnumTaskItems items)
        {
            items = new TaskEnumerator(new List<Task>(Tasks.Items));
            return 0;
        }

        int IVsTaskProvider.ImageList(out IntPtr imageList) { imageList = IntPtr.Zero; return Task.NotImplemented; }
        int IVsTaskProvider.SubcategoryList(uint count, string[] names, out uint actual) { actual = 0; return 0; }
        int IVsTaskProvider.ReRegistrationKey(out string key) { key = null; return Task.NotImplemented; }
        int IVsTaskProvider.OnTaskListFinalRelease(IVsTaskList taskList) { list = null; return 0; }

        private class TaskEnumerator : IVsEnumTaskItems
        {
            private readonly List<Task> tasks;
            private int next;

            public TaskEnumerator(List<Task> tasks)
            {
                this.tasks = tasks;
            }

            public int Next(uint count, IVsTaskItem[] items, uint[] fetched)
            {
                uint taken = 0;
                for (; taken < count && next < tasks.Count; taken++)
                    items[taken] = tasks[next++];
                if (fetched != null && fetched.Length > 0)
                    fetched[0] = taken;
                return taken == count ? 0 : 1;
            }

            public int Skip(uint count) { next += (int)count; return next <= tasks.Count ? 0 : 1; }
            public int Reset() { next = 0; return 0; }
            public int Clone(out IVsEnumTaskItems clone) { clone = new TaskEnumerator(tasks) { next = next }; return 0; }
        }
    }

    /// <summary>
    /// The tasks of a provider; each change refreshes the error list unless refresh is suspended.
    /// </summary>
    public class TaskCollection
    {
        private readonly ErrorListProvider owner;
        internal readonly List<Task> Items = new List<Task>();

        /// <summary>
        /// Only Add, Clear and Count exist here; the SDK's TaskCollection can also remove single
        /// tasks, be indexed and be enumerated.
        /// </summary>
        internal TaskCollection(ErrorListProvider owner)
        {
            this.owner = owner;
        }

        public int Count
        {
            get { return Items.Count; }
        }

        public void Add(Task task)
        {
            Items.Add(task);
            owner.Refresh();
        }

        public void Clear()
        {
            Items.Clear();
            owner.Refresh();
        }
    }
}
