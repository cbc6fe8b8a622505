/*
 * Shows analysis results in an editor tool window and turns them into text reports. Analyses start
 * through the host (EditorHost) or directly through RunAnalyze, and the analyser built by
 * GetAnalyser reports back through OnAnalysisProgress, OnObjectProgress, OnLoadComplete and
 * OnAnalysisFinished; the UI helpers they call check InvokeRequired and marshal to the UI thread.
 * Finished issues are copied into issueList, and ShowIssues renders them either into the virtual
 * list, through the shared listItems store, or into one of two tree groupings. Summary mode
 * instead fills listItems with per-object rows gathered during the analysis in summaryItems.
 * Double-clicks map a row or node back to its Issue or DatabaseObject and move the editor there,
 * while the context menu builds reports from issueList or the analyser's database.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using EnvDTE;
using SqlCodeGuard.Core;
using SqlCodeGuard.Core.Database;

namespace SqlCodeGuard.Addin
{
    /// <summary>
    /// Tool window that runs analyses through the host and shows their issues as a flat virtual
    /// list, two tree groupings or a per-object summary. It also copies, converts and exports
    /// reports, and shows objects that could not be parsed.
    /// </summary>
    public class IssuesWindow : UserControl
    {
        /// <summary>
        /// Assigned from outside this class. The toolbar commands, status bar progress, document
        /// navigation and report editors all reach the host through it.
        /// </summary>
        internal WindowManager EditorHost = null;
        /// <summary>
        /// Used for navigation only when EditorHost.resetOnAnalyze is set. ShowIssue checks that
        /// the document is still open before it activates it.
        /// </summary>
        internal Document ActiveDocument = null;
        internal Window ActiveWindow = null;
        /// <summary>
        /// Created by GetAnalyser, which is the only place this field is read, so every use goes
        /// through the callback wiring done there.
        /// </summary>
        private CodeGuardAnalyser analyser;

        /// <summary>
        /// When true, OnAnalysisProgress collects summaryItems, OnAnalysisFinished builds the
        /// summary list, and UpdateControls shows only summaryListView. This class reads it but
        /// does not change it.
        /// </summary>
        internal bool summaryMode = false;
        /// <summary>
        /// OnAnalysisProgress adds one entry per processed object in summary mode, and LoadSummary
        /// sorts the entries in place; this class only adds to and sorts it.
        /// </summary>
        internal readonly List<SortItem> summaryItems = new List<SortItem>();
        /// <summary>
        /// Picks the red status colour in UpdateIssuesStatistic.
        /// </summary>
        internal bool hasUnparsed;
        /// <summary>
        /// Copied into the reader's settings before a quick analysis.
        /// </summary>
        internal bool unparseble;
        /// <summary>
        /// Added to an issue's line when the caret is moved to it. RunAnalyze sets it to 0 and
        /// OnAnalysisFinished sets it back to 2. For example, an issue on line 5 lands on line 7
        /// after a host-driven analysis, but on line 5 after RunAnalyze.
        /// </summary>
        private int issueLineOffset = 2;
        /// <summary>
        /// Holds the last value passed to SetControlsEnabled. UpdateControls derives every button's
        /// state from it; the abort button gets the opposite value.
        /// </summary>
        private bool controlsEnabled = true;
        /// <summary>
        /// The summaryListView column last clicked, handed to SortItemComparer as its sortMode. It
        /// stays 0 until the first click.
        /// </summary>
        private int summarySortColumn;
        /// <summary>
        /// Gates OnShowUnparsed. It is false at start and after RunAnalyze, and true only after
        /// OnAnalysisFinished.
        /// </summary>
        private bool showAnalysisType;
        /// <summary>
        /// The issue column last clicked, always 0 to 4 because OnColumnClick filters the values.
        /// It starts at 0, so issues first sort by object name and then by position.
        /// </summary>
        private int sortByColumn;
        /// <summary>
        /// One backing store shared by both virtual lists. It holds issue rows in list view and
        /// summary rows in summary mode, so whichever list is shown must have a VirtualListSize
        /// that matches its count.
        /// </summary>
        private readonly List<ListViewItem> listItems = new List<ListViewItem>();
        /// <summary>
        /// The snapshot of issues currently displayed. UpdateIssuesList replaces it wholesale and
        /// UpdateListView sorts it in place. The trees and the convert and export reports read this
        /// list, not the analyser's.
        /// </summary>
        private readonly List<Issue> issueList = new List<Issue>();

        private IContainer components;
        /// <summary>
        /// Virtual details list for the flat issue view (cbView index 0). Its rows come from
        /// listItems through lvIssues_RetrieveVirtualItem.
        /// </summary>
        private ListView lvIssues;
        private ColumnHeader columnObject;
        private ColumnHeader columnCode;
        private ColumnHeader columnText;
        private ColumnHeader columnPosition;
        private ColumnHeader columnMessage;
        private ToolStrip toolStrip;
        /// <summary>
        /// Runs an analysis of the active document through the host.
        /// </summary>
        private ToolStripButton cmdAnalyze;
        /// <summary>
        /// Calls EditorHost.SelectIssues.
        /// </summary>
        private ToolStripButton toolStripButton1;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripLabel toolStripLabel1;
        private ToolStripSeparator toolStripSeparator3;
        /// <summary>
        /// Shared by both tree groupings (cbView index 1 and 2). It uses imageList1 for object
        /// icons.
        /// </summary>
        private TreeView treeModules;
        /// <summary>
        /// Opens the about dialog.
        /// </summary>
        private ToolStripButton toolStripButton3;
        /// <summary>
        /// Starts a full analysis through the host.
        /// </summary>
        private ToolStripButton toolStripButton2;
        private ToolStripSeparator toolStripSeparator4;
        /// <summary>
        /// Index 0 is the flat list, 1 groups by error code and 2 groups by object. Its item texts
        /// come from the string table.
        /// </summary>
        private ToolStripComboBox cbView;
        private ToolStripSeparator toolStripSeparator6;
        /// <summary>
        /// The abort button. UpdateControls enables it only while the other commands are disabled.
        /// </summary>
        private ToolStripButton toolStripButton5;
        private ImageList imageList1;
        /// <summary>
        /// Opens the object search. It is enabled only when the view at index 2 is selected.
        /// </summary>
        private ToolStripButton toolStripButton9;
        private ToolStripSeparator toolStripSeparator7;
        private ColumnHeader columnSummaryObject;
        private ColumnHeader columnSummaryCost;
        /// <summary>
        /// Starts a quick analysis through the host.
        /// </summary>
        private ToolStripButton toolStripButton4;
        /// <summary>
        /// Virtual list for summary rows. It shares listItems with lvIssues, so only one of the two
        /// is filled at a time.
        /// </summary>
        internal ListView summaryListView;
        private ToolStripSeparator toolStripSeparator5;
        private ColumnHeader columnSummaryRatio;
        private ColumnHeader columnSummarySize;
        private ContextMenuStrip contextMenu;
        private ToolStripMenuItem copyMenuItem;
        private ToolStripSeparator contextSeparator1;
        private ToolStripMenuItem copyAllMenuItem;
        private ToolStripMenuItem exportMenuItem;
        private ToolStripMenuItem convertMenuItem;
        private ToolStripMenuItem exportToFileMenuItem;
        private SaveFileDialog saveFileDialog;
        private ToolStripSeparator contextSeparator2;
        private ToolStripMenuItem unparsedMenuItem;

        public IssuesWindow()
        {
            InitializeComponent();

            // Changing the index from -1 raises SelectedIndexChanged, so OnViewChanged runs here.
            // Its ShowIssues ends in UpdateIssuesStatistic, which calls GetAnalyser, so the
            // analyser and its settings are loaded during construction.
            cbView.SelectedIndex = 0;
            // Applies the list-view visibility and button states with every command enabled and
            // abort disabled.
            SetControlsEnabled(true);

            // The export dialog starts in the user's documents folder.
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }


        /// <summary>
        /// Creates the analyser on first use and loads its settings from the application data
        /// folder. It also copies the compression setting into the process-wide
        /// SqlCodeGuardEnvironment flag, so that flag is only set once the analyser exists.
        /// </summary>
        internal CodeGuardAnalyser GetAnalyser()
        {
            if (analyser == null)
            {
                analyser = new CodeGuardAnalyser();
                // The settings path is the roaming application data folder followed by a suffix
                // taken from the string table.
                var path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + StringTable.cd(-1594112592);
                this.analyser.Settings.CopyFrom(SqlCodeGuardSettings.Load(path));
                SqlCodeGuardEnvironment.UseCompressedContent = analyser.Settings.UseCompression;
                // These four callbacks are how the analyser and its database report back. The UI
                // helpers they call check InvokeRequired and marshal to the UI thread when needed.
                analyser.OnAnalyseComplete = OnAnalysisFinished;
                analyser.OnModuleProcessed = OnAnalysisProgress;
                analyser.Database.OnReadObject = OnObjectProgress;
                analyser.Database.OnLoadComplete = OnLoadComplete;
            }

            return this.analyser;
        }

        /// <summary>
        /// Compares two issues on one display column. Column 3 orders by line, then by column, and
        /// returns 0 only when both match. Any unknown column treats the issues as equal.
        /// </summary>
        private static int Compare(int column, Issue p1, Issue p2)
        {
            switch (column)
            {
                // string.Compare here is culture-sensitive and places null before any non-null
                // string.
                case 0:
                    // compare module name
                    return string.Compare(p1.DatabaseObject.Name.TwoPartName,
                        p2.DatabaseObject.Name.TwoPartName);
                case 1:
                    // compare error code
                    return string.Compare(p1.ErrorCode, p2.ErrorCode);
                case 2:
                    // compare error text
                    return string.Compare(p1.ErrorText, p2.ErrorText);
                case 3:
                    // compare line
                    if (p1.Line == p2.Line)
                    {
                        if (p1.Column == p2.Column)
                        {
                            return 0;
                        }

                        if (p1.Column >= p2.Column)
                        {
                            return 1;
                        }
                        return -1;
                    }
                    if (p1.Line >= p2.Line)
                    {
                        return 1;
                    }
                    return -1;
                case 4:
                    // compare error message
                    return string.Compare(p1.ErrorMessage, p2.ErrorMessage);
                // Not reached from this class's calls, which pass only 0 to 4.
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Sorts on the column last clicked, then breaks ties. Position is the tie-breaker for most
        /// columns. When sorting by position, ties fall back to the error code. When sorting by
        /// error text, ties go to the object name and then the position.
        /// </summary>
        private int IssueComparer(Issue p1, Issue p2)
        {
            int retVal;
            switch (sortByColumn)
            {
                case 0:
                    retVal = Compare(0, p1, p2);
                    if (retVal == 0)
                    {
                        return Compare(3, p1, p2);
                    }
                    return retVal;
                case 1:
                    retVal = Compare(1, p1, p2);
                    if (retVal == 0)
                    {
                        return Compare(3, p1, p2);
                    }
                    return retVal;
                // For example, two issues with the same text on objects dbo.A and dbo.B put A
                // first. Two such issues on the same object are ordered by position.
                case 2:
                    retVal = Compare(2, p1, p2);
                    // Computed before the text check but used only when the error texts tie.
                    var nameOrder = Compare(0, p1, p2);
                    if (retVal == 0)
                    {
                        if (nameOrder == 0)
                        {
                            return Compare(3, p1, p2);
                        }
                        return nameOrder;
                    }
                    return retVal;
                // Position ignores the object, so issues from different objects at the same line
                // and column are separated only by error code.
                case 3:
                    retVal = Compare(3, p1, p2);
                    if (retVal == 0)
                    {
                        return Compare(1, p1, p2);
                    }
                    return retVal;
                case 4:
                    retVal = Compare(4, p1, p2);
                    if (retVal == 0)
                    {
                        return Compare(3, p1, p2);
                    }
                    return retVal;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Rebuilds the rows behind lvIssues in the current sort order.
        /// </summary>
        private void UpdateListView()
        {
            try
            {
                lvIssues.BeginUpdate();
                // In virtual mode the list asks for rows by index. Its size is dropped to 0 before
                // listItems is cleared so no request can index past the rebuilt store.
                lvIssues.VirtualListSize = 0;
                if (!lvIssues.VirtualMode) lvIssues.Items.Clear(); // a virtual list holds no items; Mono refuses to clear it
                // Sorting in place also sets the order in which the error-code tree adds its child
                // nodes later.
                this.issueList.Sort(IssueComparer);
                listItems.Clear();

                foreach (var issue in issueList)
                {
                    // Cell order must match the five columns that OnColumnClick and Compare number
                    // 0 to 4, and OnCopy joins these same cells. A position of -1, -1 shows as an
                    // empty cell; any other pair shows as "line, column", for example "12, 4".
                    var item = new ListViewItem(new[]
                    {
                        issue.DatabaseObject.Name.TwoPartName, 
                        issue.ErrorCode, 
                        issue.ErrorText,
                        issue.Line == -1 && issue.Column == -1 ? string.Empty : string.Format("{0}, {1}", issue.Line, issue.Column), 
                        issue.ErrorMessage
                    });

                    // OnItemDoubleClick casts this Tag back to Issue, so every issue row must
                    // carry one.
                    item.Tag = issue;
                    listItems.Add(item);
                }
            }
            finally
            {
                // Runs in finally, so even a failed rebuild leaves the list size equal to the
                // number of rows actually stored.
                lvIssues.VirtualListSize = listItems.Count;
                lvIssues.EndUpdate();
            }
        }

        /// <summary>
        /// Analyses the given source text directly on the calling thread. Positions are not offset,
        /// and the unparsed-objects view is turned off until a host-driven analysis finishes.
        /// </summary>
        public void RunAnalyze(string source)
        {
            SetStatus("Analyzing...", Color.Blue);
            showAnalysisType = false;
            issueLineOffset = 0;
            bool exceedLimit;
            // exceedLimit chooses between the two final status messages below.
            var modules = GetAnalyser().GetIssues(source, out exceedLimit);
            // UpdateIssuesList ends in ShowIssues, which writes the issue statistics to the
            // status. The messages below then overwrite it.
            UpdateIssuesList(modules);
            if (exceedLimit)
            {
                SetStatus("The limit of the issues has been exceeded", Color.Red);
            }
            else
            {
                SetStatus("Done", SystemColors.WindowText);
            }
            // Re-enables the commands regardless of their earlier state.
            SetControlsEnabled(true);
        }

        /// <summary>
        /// Can be called from a worker thread, so the call is marshalled to the UI thread before
        /// the label is touched.
        /// </summary>
        internal void SetStatus(string status, Color color)
        {
            if (InvokeRequired)
            {
                // Invoke blocks the calling thread until the UI thread has run the update.
                Invoke(new StatusHandler(SetStatus), status, color);
                return;
            }

            toolStripLabel1.Text = status;
            toolStripLabel1.ForeColor = color;
        }

        /// <summary>
        /// Despite the name, this sets the host status bar text with the progress bar hidden. The
        /// toolbar label is not touched.
        /// </summary>
        internal void SetStatus(string stageName)
        {
            SetProgress(false, stageName, 0, 0);
        }

        /// <summary>
        /// Marshals to the UI thread and then drives the host status bar progress. Passing visible
        /// false hides the bar.
        /// </summary>
        internal void SetProgress(bool visible, string stageName, int step, int steps)
        {
            if (InvokeRequired)
            {
                Invoke(new ProgressHandler(SetProgress), visible, stageName, step, steps);
                return;
            }
            // Forwards straight to the host's DTE status bar, so EditorHost must already be
            // assigned.
            EditorHost.Dte.StatusBar.Progress(visible, stageName, step, steps);
        }

        /// <summary>
        /// Replaces the issue snapshot and redraws it on the UI thread. Errors are only traced, so
        /// a failed redraw leaves the window as it was rather than taking down the host.
        /// </summary>
        private void UpdateIssuesList(IEnumerable<Issue> issues)
        {
            if (InvokeRequired)
            {
                // Invoke waits for the UI thread, so the caller continues only after the view has
                // been rebuilt.
                Invoke(new LoadIssuesHandler(UpdateIssuesList), issues);
                return;
            }
            try
            {
                // The references are copied into issueList, so later additions to the source
                // collection, such as the analyser's IssueList, do not appear until the next call.
                issueList.Clear();
                issueList.AddRange(issues);
                ShowIssues();
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                Trace.TraceError(ex.StackTrace);
            }
        }

        private void OnAnalyzeClick(object sender, EventArgs e)
        {
            EditorHost.RunAnalysisOnActiveDocument();
        }

        private void OnSelectIssuesClick(object sender, EventArgs e)
        {
            EditorHost.SelectIssues();
        }

        private void OnItemDoubleClick(object sender, EventArgs e)
        {
            try
            {
                // Throws when nothing is selected. The catch below turns that into a no-op.
                int index = lvIssues.SelectedIndices[0];
                // The selected index maps straight into listItems, because lvIssues is virtual and
                // its rows are exactly that store.
                var item = listItems[index];
                if (item == null) return;
                var issue = (Issue)item.Tag;
                ShowIssue(issue);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                Trace.TraceError(ex.StackTrace);
            }
        }

        private void OnColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Only the five issue columns change the sort order.
            switch (e.Column)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                case 4:
                    sortByColumn = e.Column;
                    // Uses a full ShowIssues rather than UpdateListView alone, so the status line
                    // is refreshed as well.
                    ShowIssues();
                    break;
            }
        }

        /// <summary>
        /// SelectedIndex 1 groups issues under their error code. Any other index groups them under
        /// their database object.
        /// </summary>
        private void UpdateTreeView()
        {
            if (cbView.SelectedIndex == 1)
            {
                //grouped by error code
                var groups = new SortedList<string, TreeNode>();
                foreach (var issue in issueList)
                {
                    // The first issue of each code sets the group caption, so that issue's
                    // ErrorText is the one shown.
                    if (!groups.ContainsKey(issue.ErrorCode))
                    {
                        groups[issue.ErrorCode] = new TreeNode(string.Format("{0} - {1}", issue.ErrorCode, issue.ErrorText));
                    }
                    string subitem;
                    // When resetOnAnalyze is set, the issues come from the single active document,
                    // so the object name is left out of each line.
                    if (!EditorHost.resetOnAnalyze)
                    {
                        // The format string comes from the string table. It receives the object
                        // name, line, column and message as arguments 0 to 3.
                        subitem = string.Format(StringTable.cd(-1594111143), issue.DatabaseObject.Name.TwoPartName, issue.Line, issue.Column, issue.ErrorMessage);
                    }
                    else
                    {
                        subitem = string.Format("[{0},{1}] {2}", issue.Line, issue.Column, issue.ErrorMessage);
                    }
                    // Children keep issueList order, which is the last sort applied by
                    // UpdateListView.
                    var node = groups[issue.ErrorCode].Nodes.Add(subitem);
                    // Each child shows its object's icon. GetImageIndex returns an index into
                    // imageList1, the tree's image list.
                    node.ImageIndex = WinformsDatabaseObjectHelper.GetImageIndex(issue.DatabaseObject);
                    node.SelectedImageIndex = node.ImageIndex;
                    node.Tag = issue;
                }
                foreach (var node in groups.Values)
                {
                    // A group holding a single issue is collapsed into one node. Its Tag becomes
                    // the issue, so a double-click on the group opens it directly.
                    if (1 == node.Nodes.Count)
                    {
                        var issue = node.Nodes[0].Tag as Issue;
                        node.Nodes.Clear();
                        node.Tag = issue;
                        node.Text = string.Format("{0} - {1}, [{2},{3}] {4}", issue.ErrorCode, issue.ErrorText, issue.Line, issue.Column, issue.ErrorMessage);
                    }
                    else
                    {
                        // For example, a code with 3 issues ends with " (3 items)".
                        node.Text += string.Format(" ({0} items)", node.Nodes.Count);
                    }
                }

                try
                {
                    treeModules.BeginUpdate();
                    treeModules.Nodes.Clear();
                    // Keys come out in SortedList order, so groups appear sorted by error code.
                    foreach (string key in groups.Keys)
                    {
                        treeModules.Nodes.Add(groups[key]);
                    }
                }
                finally
                {
                    treeModules.EndUpdate();
                }
            }
            else
            {
                //grouped by .sql files
                try
                {
                    treeModules.BeginUpdate();
                    treeModules.Nodes.Clear();

                    // Keyed by object name, so an object with many issues gets only one node. The
                    // SortedList orders the nodes by that name.
                    var moduleNames = new SortedList<string, DatabaseObject>();
                    foreach (var issue in issueList)
                    {
                        // Objects whose own IssueList is empty are left out, even if issueList
                        // still holds issues for them.
                        if (issue.DatabaseObject.IssueList.Count > 0)
                        {
                            moduleNames[issue.DatabaseObjectName] = issue.DatabaseObject;
                        }
                    }

                    foreach (var files in moduleNames.Values)
                    {
                        // Top-level nodes carry the DatabaseObject as their Tag.
                        // SearchInObjectsTree matches on it, and OnTreeDoubleClick ignores these
                        // nodes because they hold no Issue.
                        TreeNode file = new TreeNode(files.Name.TwoPartName);
                        file.ImageIndex = WinformsDatabaseObjectHelper.GetImageIndex(files);
                        file.Tag = files;
                        file.SelectedImageIndex = file.ImageIndex;
                        // Child nodes list the object's own IssueList, not the filtered issueList
                        // snapshot.
                        foreach (var issue in files.IssueList)
                        {
                            var node = new TreeNode
                                           {
                                               Tag = issue, 
                                               Text = string.Format("{0} - {1}, [{2},{3}] {4}", issue.ErrorCode,
                                                   issue.ErrorText, issue.Line, issue.Column, issue.ErrorMessage),
                                               ImageIndex = -1,
                                               SelectedImageIndex = -1
                                           };
                            file.Nodes.Add(node);
                        }
                        treeModules.Nodes.Add(file);
                    }
                }
                finally
                {
                    treeModules.EndUpdate();
                }
            }
        }

        private void UpdateIssuesStatistic()
        {
            // Red marks that at least one analysed object had unparsed code.
            if (hasUnparsed)
            {
                // Counts come from the analyser's IssueList and Database, not from the displayed
                // issueList snapshot.
                SetStatus(string.Format("Issues: {0}, Objects: {1}", GetAnalyser().IssueList.Count, GetAnalyser().Database.Objects.Count), Color.Red);
            }
            else
            {
                SetStatus(string.Format("Issues: {0}, Objects: {1}", GetAnalyser().IssueList.Count, GetAnalyser().Database.Objects.Count), SystemColors.WindowText);
            }
        }

        /// <summary>
        /// Redraws the current view. Both controls are held in update mode, and the statistics are
        /// refreshed in finally even if the redraw fails.
        /// </summary>
        private void ShowIssues()
        {
            try
            {
                SetStatus("Building results...", Color.Blue);
                treeModules.BeginUpdate();
                lvIssues.BeginUpdate();
                // Clearing also zeroes summaryListView, so showing issues drops any summary rows
                // from the shared store.
                ClearIssues();
                // Runs a full garbage collection on each redraw, after ClearIssues has released
                // the old rows and nodes.
                GC.Collect();
                // Index 0 fills the list view and indexes 1 and 2 fill the tree; any other index
                // leaves both views cleared.
                switch (cbView.SelectedIndex)
                {
                    case 1:
                    case 2:
                        UpdateTreeView();
                        break;
                    case 0:
                        UpdateListView();
                        break;
                }
            }
            finally
            {
                treeModules.EndUpdate();
                lvIssues.EndUpdate();
                UpdateIssuesStatistic();
            }
        }

        /// <summary>
        /// Clears both lists and the shared row store. Virtual sizes are zeroed first so that
        /// neither list reads stale indices.
        /// </summary>
        private void ClearIssues()
        {
            treeModules.Nodes.Clear();
            if (!lvIssues.VirtualMode) lvIssues.Items.Clear(); // a virtual list holds no items; Mono refuses to clear it
            summaryListView.VirtualListSize = 0;
            lvIssues.VirtualListSize = 0;
            listItems.Clear();
        }

        /// <summary>
        /// Called when a host-driven analysis completes. It reloads the issues, restores the
        /// controls, enables the unparsed-objects view and sets the line offset back to 2.
        /// </summary>
        internal void OnAnalysisFinished(object sender, EventArgs e)
        {
            // Passes the analyser's live IssueList, which UpdateIssuesList copies on the UI
            // thread.
            UpdateIssuesList(GetAnalyser().IssueList);
            if (summaryMode)
            {
                // LoadSummary runs after the issues are shown and clears them again, so in summary
                // mode only summary rows remain in listItems.
                Invoke(new MethodInvoker(LoadSummary));
            }
            SetProgress(false, "Done", 0, 0);
            UpdateIssuesStatistic();
            SetControlsEnabled(true);
            showAnalysisType = true;
            // Only RunAnalyze and this method change the offset.
            issueLineOffset = 2;
        }

        /// <summary>
        /// Progress is reported only on every tenth object, to limit cross-thread calls to the UI.
        /// </summary>
        internal void OnObjectProgress(SqlCodeGuard.Core.Database.Database caller, DatabaseObject databaseObject, int totalObjects, int processedObjects)
        {
            // For example, with 25 objects progress appears at 10 and 20. The bar is hidden again
            // by OnLoadComplete or OnAnalysisFinished.
            if (processedObjects % 10 == 0)
            {
                SetProgress(true, string.Format("Object {0} from {1} analysis is completed...", processedObjects, totalObjects), processedObjects, totalObjects);
            }
        }

        internal void OnAnalysisProgress(DatabaseObject module, int step, int steps)
        {
            // hasUnparsed only turns on here. Nothing in this class resets it.
            if (module.HaveUnparsed)
            {
                hasUnparsed = true;
            }

            // A quick analysis sums up each object: its complexity and its number of statements.
            if (summaryMode)
            {
                bool unparsed;
                double complexity;
                int statements;
                // Complexity and statement count are recomputed from module.Definition for each
                // processed object.
                GetAnalyser().GetComplexity(module.Definition, out unparsed, out complexity, out statements);
                // LoadSummary later shows Cost, Cost divided by Size, and Size. For example, Cost
                // 12 over Size 4 gives a ratio of 3 before formatting.
                summaryItems.Add(new SortItem { Target = module, Cost = complexity, Size = statements });
            }

            // Uses the same ten-step throttle as OnObjectProgress, and the message also shows the
            // running issue count.
            if (step % 10 == 0)
            {
                SetProgress(true, string.Format("Object {0} from {1} analysis is completed. Issues found: {2}", step, steps, GetAnalyser().IssueList.Count), step, steps);
            }
        }

        private void OnTreeDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                TreeNode node = treeModules.SelectedNode;
                if (node == null) return;
                // Object nodes and group nodes with several issues carry no Issue, so nothing
                // happens for them. A collapsed single-issue group does open.
                var issue = node.Tag as Issue;
                if (issue == null) return;
                ShowIssue(issue);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                Trace.TraceError(ex.StackTrace);
            }
        }

        /// <summary>
        /// Moves the editor caret to the issue. In single-document mode it uses the active
        /// document, but only if that document is still open. Otherwise it opens the document of
        /// the issue's object.
        /// </summary>
        private void ShowIssue(Issue issue)
        {
            try
            {
                if (EditorHost.resetOnAnalyze)
                {
                    if (EditorHost.IsDocumentOpen(ActiveDocument))
                    {
                        // make the editor window activate and select issue
                        ActiveDocument.Activate();
                        var ctd = (TextDocument)ActiveDocument.Object("TextDocument");
                        // The last argument false moves the caret without extending the selection.
                        ctd.Selection.MoveToDisplayColumn(issue.Line + issueLineOffset, issue.Column, false);
                    }
                }
                else
                {
                    // The object's editor document is opened and the caret is moved the same way
                    // as above.
                    var doc = EditorHost.OpenObjectDocument(issue.DatabaseObject);

                    var ctd = (TextDocument)doc.Object("TextDocument");
                    ctd.Selection.MoveToDisplayColumn(issue.Line + issueLineOffset, issue.Column, false);
                }
            }
            catch (Exception ex)
            {
                // Navigation errors are shown to the user and logged, whereas the list and tree
                // handlers only trace them.
                MessageBox.Show(ex.Message, StringTable.cd(-1594112181), MessageBoxButtons.OK, MessageBoxIcon.Error);
                SqlCodeGuardEnvironment.LogException(ex);
            }
        }

        private void OnAboutClick(object sender, EventArgs e)
        {
            // Creates the analyser, and with it the process-wide compression flag, before
            // AboutDialog opens.
            GetAnalyser();

            using (AboutDialog form = new AboutDialog())
            {
                form.ShowDialog();
            }
        }

        private void OnFullAnalysisClick(object sender, EventArgs e)
        {
            EditorHost.StartFullAnalysis();
        }

        private void OnViewChanged(object sender, EventArgs e)
        {
            // ShowIssues rebuilds the newly chosen view first. UpdateControls then swaps which
            // control is visible and enables search only at index 2.
            ShowIssues();
            UpdateControls();
        }

        /// <summary>
        /// Only a request: the analyser decides when to stop. The button is disabled at once so the
        /// request is not repeated.
        /// </summary>
        private void OnAbortClick(object sender, EventArgs e)
        {
            this.GetAnalyser().RequestAbort();
            toolStripButton5.Enabled = false;
        }

        public void OnLoadComplete()
        {
            // Hides any status bar progress left by OnObjectProgress once the database has loaded.
            SetStatus("Ready", Color.Blue);
            SetProgress(false, "Done", 0, 0);
        }

        /// <summary>
        /// Summary mode hides both issue views. The abort button is enabled exactly when the other
        /// commands are disabled. Search needs the view at index 2 as well as enabled controls.
        /// </summary>
        private void UpdateControls()
        {
            if (summaryMode)
            {
                treeModules.Visible = false;
                lvIssues.Visible = false;
                summaryListView.Visible = true;
            }
            else
            {
                // Index 0 shows the list; indexes 1 and 2 show the shared tree.
                treeModules.Visible = cbView.SelectedIndex != 0;
                lvIssues.Visible = cbView.SelectedIndex == 0;
                summaryListView.Visible = false;
            }

            toolStripButton4.Enabled = controlsEnabled;
            cmdAnalyze.Enabled = controlsEnabled;
            toolStripButton1.Enabled = controlsEnabled;
            cbView.Enabled = controlsEnabled && !summaryMode;
            toolStripButton2.Enabled = controlsEnabled;
            toolStripButton5.Enabled = !controlsEnabled;
            toolStripButton9.Enabled = controlsEnabled && cbView.SelectedIndex == 2;
            treeModules.Enabled = controlsEnabled;
            summaryListView.Enabled = controlsEnabled;
            lvIssues.Enabled = controlsEnabled;
        }

        internal void SetControlsEnabled(bool enable)
        {
            if (InvokeRequired)
            {
                // Lets analysis callbacks on other threads enable or disable the commands.
                Invoke(new ControlsEnabledHandler(SetControlsEnabled), enable);
                return;
            }

            controlsEnabled = enable;
            UpdateControls();
        }

        /// <summary>
        /// Searches only top-level nodes tagged with a DatabaseObject, so it works only in the
        /// grouping by object. Matches are made by three-part name, and the first match is
        /// selected.
        /// </summary>
        private void SearchInObjectsTree()
        {
            var list = new List<DatabaseObject>();
            foreach (TreeNode node in treeModules.Nodes)
            {
                if (node.Tag is DatabaseObject)
                {
                    list.Add(node.Tag as DatabaseObject);
                }
            }

            // FindObject is given only the objects collected above, and its SelectedObject is used
            // only after OK.
            using (FindObject find = new FindObject(list))
            {
                // Shares imageList1, so the results show the same icons as the tree.
                find.ResultsList.SmallImageList = imageList1;
                if (find.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                foreach (TreeNode node in treeModules.Nodes)
                {
                    if (node.Tag == null) continue;
                    if (!(node.Tag is DatabaseObject)) continue;

                    if ((node.Tag as DatabaseObject).Name.ThreePartName.Equals(find.SelectedObject.Name.ThreePartName))
                    {
                        treeModules.SelectedNode = node;
                        treeModules.SelectedNode.EnsureVisible();
                        treeModules.Focus();
                        break;
                    }
                }
            }
        }

        private void OnTreeKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void OnSearchClick(object sender, EventArgs e)
        {
            SearchInObjectsTree();
        }

        private void OnQuickAnalysisClick(object sender, EventArgs e)
        {
            EditorHost.StartQuickAnalysis();
        }

        /// <summary>
        /// In summary mode listItems holds summary rows, so the Tag is a DatabaseObject. Without a
        /// selection the index throws and the catch ignores the click.
        /// </summary>
        private void OnSummaryDoubleClick(object sender, MouseEventArgs e)
        {
            try
            {
                int index = summaryListView.SelectedIndices[0];
                var item = listItems[index];
                if (item == null) return;
                var obj = (DatabaseObject)item.Tag;
                // Only opens the object's document; no caret is moved.
                EditorHost.OpenObjectDocument(obj);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.Message);
                Trace.TraceError(ex.StackTrace);
            }
        }

        /// <summary>
        /// Rebuilds the summary rows in the sort order of the last clicked summary column.
        /// </summary>
        internal void LoadSummary()
        {
            // Writes to the host status bar text, not to the toolbar label.
            SetStatus("Building results...");
            // ClearIssues empties listItems and zeroes both virtual sizes, so the rows built below
            // replace any issue rows.
            ClearIssues();
            var comparer = new SortItemComparer();
            comparer.sortMode = summarySortColumn;
            // Sorts summaryItems in place, so that order stays until another column is clicked.
            summaryItems.Sort(comparer);
            try
            {
                summaryListView.BeginUpdate();
                foreach (var entry in summaryItems)
                {
                    // The ratio is Cost per statement. A Size of 0 leaves the cell empty instead
                    // of dividing, so Cost 9 with Size 3 shows 3 while Size 0 shows nothing. Size
                    // uses the invariant culture, and both Cost and the ratio use a format from
                    // the string table.
                    var item = new ListViewItem(new[]
                    {
                        entry.Target.Name.TwoPartName,
                        entry.Cost.ToString(StringTable.cd(-1594111399)),
                        entry.Size == 0 ? string.Empty : (entry.Cost * 1d / entry.Size).ToString(StringTable.cd(-1594111399)),
                        entry.Size.ToString(CultureInfo.InvariantCulture)
                    });
                    // OnSummaryDoubleClick casts this Tag back to DatabaseObject.
                    item.Tag = entry.Target;
                    listItems.Add(item);
                }
                // Set only after every row exists, so the list never asks for an index that has
                // not been built.
                summaryListView.VirtualListSize = listItems.Count;
            }
            finally
            {
                summaryListView.EndUpdate();
            }
            SetStatus("Done");
        }

        private void OnSummaryColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Any column index is passed on, and SortItemComparer decides what each value means.
            summarySortColumn = e.Column;
            LoadSummary();
        }

        /// <summary>
        /// The tree views copy the node text. The list view copies the selected row with its cells
        /// joined by commas.
        /// </summary>
        private void OnCopy(object sender, EventArgs e)
        {
            switch (cbView.SelectedIndex)
            {
                case 1:
                case 2:
                    var node = treeModules.SelectedNode;
                    if (node != null)
                    {
                        var text = node.Text;
                        if (!string.IsNullOrEmpty(text))
                        {
                            Clipboard.SetText(text);
                        }
                    }
                    break;
                case 0:
                    if (lvIssues.SelectedIndices.Count > 0)
                    {
                        int index = lvIssues.SelectedIndices[0];
                        var item = listItems[index];
                        if (item != null)
                        {
                            string text = string.Empty;
                            string separator = string.Empty;
                            // For example, cells A, B and "5, 3" join as "A,B,5, 3". Commas inside
                            // cells are not escaped.
                            for (int i = 0; i < item.SubItems.Count; i++)
                            {
                                // Null cell texts become empty, so no separator is dropped.
                                text += separator + (item.SubItems[i].Text ?? string.Empty);
                                separator = ",";
                            }

                            if (!string.IsNullOrEmpty(text))
                            {
                                Clipboard.SetText(text);
                            }

                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Builds a report of object counts per type and issue counts per error code, with codes
        /// sorted, and opens it in a new editor.
        /// </summary>
        private void OnCopyAll(object sender, EventArgs e)
        {
            if (this.GetAnalyser() == null)
            {
                return;
            }

            // The report starts with a header taken from the string table.
            var sb = new System.Text.StringBuilder(StringTable.cd(-1594110546));
            sb.AppendLine();
            sb.AppendLine("----------------------------------------------------------------");
            var stat = new Dictionary<string, int>();
            // First tally: one count per object type across the whole analysed database. Types
            // print in dictionary enumeration order, unlike the codes below.
            foreach (var dbObject in this.GetAnalyser().Database.Objects.Values)
            {
                if (stat.ContainsKey(dbObject.Type))
                {
                    stat[dbObject.Type] += 1;
                }
                else
                {
                    stat[dbObject.Type] = 1;
                }
            }

            foreach (var p in stat)
            {
                // {0,31} right-aligns the type name in 31 characters.
                sb.AppendFormat("{0,31} : {1}\r\n", p.Key, p.Value);
            }

            sb.AppendLine("----------------------------------------------------------------");
            stat.Clear();
            // The second tally reuses stat for error codes over the analyser's full IssueList, not
            // the displayed snapshot.
            foreach (var issue in this.GetAnalyser().IssueList)
            {
                if (stat.ContainsKey(issue.ErrorCode))
                {
                    stat[issue.ErrorCode] += 1;
                }
                else
                {
                    stat[issue.ErrorCode] = 1;
                }
            }
            sb.AppendLine(" Error Count");
            var keys = new List<string>(stat.Keys);
            keys.Sort();
            foreach (var key in keys)
            {
                // {0,10} right-aligns each code in ten characters before the colon and its count.
                sb.AppendFormat("{0,10}:{1}\r\n", key, stat[key]);
            }
            sb.AppendLine("----------------------------------------------------------------");
            sb.AppendLine("rule based query quality analysis");
            // The finished report opens as text in a new editor.
            EditorHost.CreateNewEditor(sb.ToString());
        }

        private void OnExportMenuClick(object sender, EventArgs e)
        {

        }

        private void lvIssues_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            e.Item = listItems[e.ItemIndex];
        }

        private void summaryListView_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            e.Item = listItems[e.ItemIndex];
        }

        private void OnConvertIssues(object sender, EventArgs e)
        {
            // Above 50,000 issues the user must confirm. The count is shown in whole thousands, so
            // 73,500 shows as 73K.
            if (issueList.Count > 50000)
            {
                if (MessageBox.Show(string.Format("The query is too big to create a result page ({0}K issues).\nProcess converting?", issueList.Count / 1000), "Attention", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return;
                }
            }
            try
            {
                // Uses the same string-table header as OnCopyAll.
                var sb = new System.Text.StringBuilder(StringTable.cd(-1594110546));
                sb.AppendLine();
                sb.AppendLine("----------------------------------------------------------------");

                // One entry per object that still has issues, keyed by name. Each object's full
                // IssueList is then written under its name.
                var issues = new SortedList<string, DatabaseObject>();
                foreach (var issue in issueList)
                {
                    if (issue.DatabaseObject.IssueList.Count > 0)
                    {
                        issues[issue.DatabaseObjectName] = issue.DatabaseObject;
                    }
                }
                {
                    var keys = new List<string>(issues.Keys);
                    keys.Sort();
                    foreach (var module in keys)
                    {
                        var sp = issues[module];
                        // {0,-100} left-aligns the name in a 100-character field, followed by the
                        // object type.
                        sb.AppendFormat("object: {0,-100}{1}\r\n", sp.Name.TwoPartName, sp.Type);
                        foreach (var issue in sp.IssueList)
                        {
                            sb.AppendFormat("[{0,15}] {1} {2}, position[{3} - {4}]\r\n", issue.ErrorCode, issue.ErrorText, issue.ErrorMessage, issue.Column, issue.Line);
                        }
                        sb.AppendLine("--------------------");
                    }
                    sb.AppendLine("----------------------------------------------------------------");
                    sb.AppendLine("rule based query quality analysis");
                    EditorHost.CreateNewEditor(sb.ToString());
                }
            }
            catch (Exception ex)
            {
                // Failures are traced, logged and shown, and nothing is rethrown to the host.
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                SqlCodeGuardEnvironment.LogException(ex);
                MessageBox.Show("Conversion failed: " + ex.Message, StringTable.cd(-1594112181), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Writes the same report layout as the convert command to a UTF-8 file, overwriting any
        /// existing file. Write errors are logged and shown instead of being thrown.
        /// </summary>
        private void OnExportIssues(object sender, EventArgs e)
        {
            // Clearing FileName makes the dialog open without the previous name.
            saveFileDialog.FileName = string.Empty;
            if (saveFileDialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            try
            {
                // append false replaces any existing file. Encoding.UTF8 makes the writer emit a
                // byte order mark.
                using (var sw = new System.IO.StreamWriter(saveFileDialog.FileName, false, System.Text.Encoding.UTF8))
                {
                    sw.WriteLine(StringTable.cd(-1594110546));
                    sw.WriteLine("----------------------------------------------------------------");

                    var issues = new SortedList<string, DatabaseObject>();
                    // Built from issueList exactly as in OnConvertIssues, so both reports list the
                    // same objects.
                    foreach (var issue in issueList)
                    {
                        if (issue.DatabaseObject.IssueList.Count > 0)
                        {
                            issues[issue.DatabaseObjectName] = issue.DatabaseObject;
                        }
                    }
                    var keys = new List<string>(issues.Keys);
                    keys.Sort();
                    foreach (var module in keys)
                    {
                        var obj = issues[module];
                        // The format arguments give the same padding as the convert report.
                        sw.WriteLine("object: {0,-100}{1}", obj.Name.TwoPartName, obj.Type);
                        foreach (var issue in obj.IssueList)
                        {
                            sw.WriteLine("[{0,15}] {1} {2}, position[{3} - {4}]", issue.ErrorCode, issue.ErrorText, issue.ErrorMessage, issue.Column, issue.Line);
                        }
                        sw.WriteLine("--------------------");
                    }

                    sw.WriteLine("----------------------------------------------------------------");
                    sw.WriteLine("rule based query quality analysis");
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                SqlCodeGuardEnvironment.LogException(ex);
                MessageBox.Show("Conversion failed: " + ex.Message, StringTable.cd(-1594112181), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OnIssuesSave(object sender, CancelEventArgs e)
        {

        }

        /// <summary>
        /// Available only after a host-driven analysis, because RunAnalyze clears showAnalysisType.
        /// It concatenates the definition of every object with unparsed code, each followed by the
        /// same string-table text.
        /// </summary>
        private void OnShowUnparsed(object sender, EventArgs e)
        {
            if (!showAnalysisType)
            {
                MessageBox.Show(StringTable.cd(-1594110074), StringTable.cd(-1594110168), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            try
            {
                var sb = new System.Text.StringBuilder();
                // This local is separate from the hasUnparsed field and only records whether this
                // scan found any object.
                var hasUnparsed = false;
                // Scans every object in the analyser's database, not only those with issues in the
                // view.
                foreach (var module in this.GetAnalyser().Database.Objects.Values)
                {
                    if (module.HaveUnparsed)
                    {
                        // Each definition is followed by a string-table separator line, so all
                        // objects appear one after another in a single editor.
                        sb.Append(module.Definition);
                        sb.AppendLine(StringTable.cd(-1594110146));
                        hasUnparsed = true;
                    }
                }

                if (!hasUnparsed)
                {
                    MessageBox.Show(StringTable.cd(-1594110199), StringTable.cd(-1594110168), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }
                EditorHost.CreateNewEditor(sb.ToString());
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                Trace.WriteLine(ex.StackTrace);
                SqlCodeGuardEnvironment.LogException(ex);
                MessageBox.Show("Convert process-window failed: " + ex.Message, StringTable.cd(-1594112181), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// components owns the context menu and the image list, so disposing it releases them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls, wires every event handler above and puts both list views in virtual
        /// mode, so their rows come only from listItems through RetrieveVirtualItem. The toolbar is
        /// added last, so docking lays it out first and gives it the top strip. The three
        /// fill-docked views then overlap below it, and their Visible flags decide which one shows.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(IssuesWindow));
            this.lvIssues = new ListView();
            this.columnObject = new ColumnHeader();
            this.columnCode = new ColumnHeader();
            this.columnText = new ColumnHeader();
            this.columnPosition = new ColumnHeader();
            this.columnMessage = new ColumnHeader();
            this.contextMenu = new ContextMenuStrip(this.components);
            this.copyMenuItem = new ToolStripMenuItem();
            this.contextSeparator1 = new ToolStripSeparator();
            this.exportMenuItem = new ToolStripMenuItem();
            this.convertMenuItem = new ToolStripMenuItem();
            this.exportToFileMenuItem = new ToolStripMenuItem();
            this.copyAllMenuItem = new ToolStripMenuItem();
            this.contextSeparator2 = new ToolStripSeparator();
            this.unparsedMenuItem = new ToolStripMenuItem();
            this.toolStrip = new ToolStrip();
            this.cmdAnalyze = new ToolStripButton();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.toolStripButton1 = new ToolStripButton();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.cbView = new ToolStripComboBox();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.toolStripLabel1 = new ToolStripLabel();
            this.toolStripButton2 = new ToolStripButton();
            this.toolStripSeparator4 = new ToolStripSeparator();
            this.toolStripButton4 = new ToolStripButton();
            this.toolStripSeparator5 = new ToolStripSeparator();
            this.toolStripButton5 = new ToolStripButton();
            this.toolStripSeparator6 = new ToolStripSeparator();
            this.toolStripButton9 = new ToolStripButton();
            this.toolStripSeparator7 = new ToolStripSeparator();
            this.toolStripButton3 = new ToolStripButton();
            this.treeModules = new TreeView();
            this.imageList1 = new ImageList(this.components);
            this.summaryListView = new ListView();
            this.columnSummaryObject = new ColumnHeader();
            this.columnSummaryCost = new ColumnHeader();
            this.columnSummaryRatio = new ColumnHeader();
            this.columnSummarySize = new ColumnHeader();
            this.saveFileDialog = new SaveFileDialog();
            this.contextMenu.SuspendLayout();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // lvIssues
            // 
            this.lvIssues.BackColor = SystemColors.Window;
            this.lvIssues.BorderStyle = BorderStyle.None;
            this.lvIssues.Columns.AddRange(new ColumnHeader[]
            {
                this.columnObject,
                this.columnCode,
                this.columnText,
                this.columnPosition,
                this.columnMessage
            });
            this.lvIssues.ContextMenuStrip = this.contextMenu;
            this.lvIssues.Dock = DockStyle.Fill;
            this.lvIssues.FullRowSelect = true;
            this.lvIssues.HideSelection = false;
            this.lvIssues.Location = new Point(0, 25);
            this.lvIssues.MultiSelect = false;
            this.lvIssues.Name = StringTable.cd(-1594110128);
            this.lvIssues.Size = new Size(880, 420);
            this.lvIssues.TabIndex = 3;
            this.lvIssues.UseCompatibleStateImageBehavior = false;
            this.lvIssues.View = View.Details;
            this.lvIssues.VirtualMode = true;
            this.lvIssues.ColumnClick += new ColumnClickEventHandler(this.OnColumnClick);
            this.lvIssues.RetrieveVirtualItem += new RetrieveVirtualItemEventHandler(this.lvIssues_RetrieveVirtualItem);
            this.lvIssues.DoubleClick += new EventHandler(this.OnItemDoubleClick);
            // 
            // columnObject
            // 
            this.columnObject.Text = StringTable.cd(-1594110293);
            this.columnObject.Width = 250;
            // 
            // columnCode
            // 
            this.columnCode.Text = StringTable.cd(-1594110282);
            this.columnCode.Width = 62;
            // 
            // columnText
            // 
            this.columnText.Text = StringTable.cd(-1594110331);
            this.columnText.Width = 216;
            // 
            // columnPosition
            // 
            this.columnPosition.Text = StringTable.cd(-1594110309);
            this.columnPosition.Width = 65;
            // 
            // columnMessage
            // 
            this.columnMessage.Text = StringTable.cd(-1594110231);
            this.columnMessage.Width = 149;
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new ToolStripItem[]
            {
                this.copyMenuItem,
                this.contextSeparator1,
                this.exportMenuItem,
                this.copyAllMenuItem,
                this.contextSeparator2,
                this.unparsedMenuItem
            });
            this.contextMenu.Name = StringTable.cd(-1594112285);
            this.contextMenu.Size = new Size(206, 126);
            // 
            // copyMenuItem
            // 
            this.copyMenuItem.Name = StringTable.cd(-1594110269);
            this.copyMenuItem.ShortcutKeys = Keys.Control | Keys.Insert;
            this.copyMenuItem.Size = new Size(205, 22);
            this.copyMenuItem.Text = StringTable.cd(-1594110428);
            this.copyMenuItem.Click += new EventHandler(this.OnCopy);
            // 
            // contextSeparator1
            // 
            this.contextSeparator1.Name = StringTable.cd(-1594112300);
            this.contextSeparator1.Size = new Size(202, 6);
            // 
            // exportMenuItem
            // 
            this.exportMenuItem.DropDownItems.AddRange(new ToolStripItem[]
            {
                this.convertMenuItem,
                this.exportToFileMenuItem
            });
            this.exportMenuItem.Name = StringTable.cd(-1594110404);
            this.exportMenuItem.Size = new Size(205, 22);
            this.exportMenuItem.Text = StringTable.cd(-1594110366);
            this.exportMenuItem.Click += new EventHandler(this.OnExportMenuClick);
            // 
            // convertMenuItem
            // 
            this.convertMenuItem.Name = StringTable.cd(-1594110352);
            this.convertMenuItem.Size = new Size(148, 22);
            this.convertMenuItem.Text = StringTable.cd(-1594110379);
            this.convertMenuItem.Click += new EventHandler(this.OnConvertIssues);
            // 
            // exportToFileMenuItem
            // 
            this.exportToFileMenuItem.Name = StringTable.cd(-1594109527);
            this.exportToFileMenuItem.Size = new Size(148, 22);
            this.exportToFileMenuItem.Text = StringTable.cd(-1594109557);
            this.exportToFileMenuItem.Click += new EventHandler(this.OnExportIssues);
            // 
            // copyAllMenuItem
            // 
            this.copyAllMenuItem.Name = StringTable.cd(-1594109547);
            this.copyAllMenuItem.Size = new Size(205, 22);
            this.copyAllMenuItem.Text = StringTable.cd(-1594109444);
            this.copyAllMenuItem.Click += new EventHandler(this.OnCopyAll);
            // 
            // contextSeparator2
            // 
            this.contextSeparator2.Name = StringTable.cd(-1594112496);
            this.contextSeparator2.Size = new Size(202, 6);
            // 
            // unparsedMenuItem
            // 
            this.unparsedMenuItem.Name = StringTable.cd(-1594109478);
            this.unparsedMenuItem.Size = new Size(205, 22);
            this.unparsedMenuItem.Text = StringTable.cd(-1594109651);
            this.unparsedMenuItem.Click += new EventHandler(this.OnShowUnparsed);
            // 
            // toolStrip
            // 
            this.toolStrip.Items.AddRange(new ToolStripItem[]
            {
                this.cmdAnalyze,
                this.toolStripSeparator1,
                this.toolStripButton1,
                this.toolStripSeparator2,
                this.cbView,
                this.toolStripSeparator3,
                this.toolStripLabel1,
                this.toolStripButton2,
                this.toolStripSeparator4,
                this.toolStripButton4,
                this.toolStripSeparator5,
                this.toolStripButton5,
                this.toolStripSeparator6,
                this.toolStripButton9,
                this.toolStripSeparator7,
                this.toolStripButton3
            });
            this.toolStrip.Location = new Point(0, 0);
            this.toolStrip.Name = StringTable.cd(-1594113113);
            this.toolStrip.Size = new Size(880, 25);
            this.toolStrip.TabIndex = 4;
            this.toolStrip.Text = StringTable.cd(-1594113113);
            // 
            // cmdAnalyze
            // 
            this.cmdAnalyze.Image = Resources2.GetAnalyzeImage();
            this.cmdAnalyze.ImageTransparentColor = Color.Magenta;
            this.cmdAnalyze.Name = StringTable.cd(-1594109687);
            this.cmdAnalyze.Size = new Size(79, 22);
            this.cmdAnalyze.Text = StringTable.cd(-1594109666);
            this.cmdAnalyze.ToolTipText = StringTable.cd(-1594109588);
            this.cmdAnalyze.Click += new EventHandler(this.OnAnalyzeClick);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = StringTable.cd(-1594113121);
            this.toolStripSeparator1.Size = new Size(6, 25);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.toolStripButton1.Image = (Image)resources.GetObject(StringTable.cd(-1594109606));
            this.toolStripButton1.ImageTransparentColor = Color.Magenta;
            this.toolStripButton1.Name = StringTable.cd(-1594109769);
            this.toolStripButton1.Size = new Size(84, 22);
            this.toolStripButton1.Text = StringTable.cd(-1594109814);
            this.toolStripButton1.Click += new EventHandler(this.OnSelectIssuesClick);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = StringTable.cd(-1594112169);
            this.toolStripSeparator2.Size = new Size(6, 25);
            // 
            // cbView
            // 
            this.cbView.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbView.Items.AddRange(new object[]
            {
                StringTable.cd(-1594109725),
                StringTable.cd(-1594109712),
                StringTable.cd(-1594109749)
            });
            this.cbView.Name = StringTable.cd(-1594109731);
            this.cbView.Size = new Size(121, 25);
            this.cbView.SelectedIndexChanged += new EventHandler(this.OnViewChanged);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = StringTable.cd(-1594112339);
            this.toolStripSeparator3.Size = new Size(6, 25);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Alignment = ToolStripItemAlignment.Right;
            this.toolStripLabel1.Name = StringTable.cd(-1594109912);
            this.toolStripLabel1.Size = new Size(38, 22);
            this.toolStripLabel1.Text = "Done";
            // 
            // toolStripButton2
            // 
            this.toolStripButton2.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.toolStripButton2.Image = (Image)resources.GetObject(StringTable.cd(-1594109889));
            this.toolStripButton2.ImageTransparentColor = Color.Magenta;
            this.toolStripButton2.Name = StringTable.cd(-1594109927);
            this.toolStripButton2.Size = new Size(96, 22);
            this.toolStripButton2.Text = StringTable.cd(-1594109839);
            this.toolStripButton2.ToolTipText = StringTable.cd(-1594109878);
            this.toolStripButton2.Click += new EventHandler(this.OnFullAnalysisClick);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = StringTable.cd(-1594109008);
            this.toolStripSeparator4.Size = new Size(6, 25);
            // 
            // toolStripButton4
            // 
            this.toolStripButton4.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.toolStripButton4.Image = (Image)resources.GetObject(StringTable.cd(-1594109042));
            this.toolStripButton4.ImageTransparentColor = Color.Magenta;
            this.toolStripButton4.Name = StringTable.cd(-1594108955);
            this.toolStripButton4.Size = new Size(94, 22);
            this.toolStripButton4.Text = StringTable.cd(-1594108934);
            this.toolStripButton4.Click += new EventHandler(this.OnQuickAnalysisClick);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = StringTable.cd(-1594108973);
            this.toolStripSeparator5.Size = new Size(6, 25);
            // 
            // toolStripButton5
            // 
            this.toolStripButton5.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.toolStripButton5.Image = (Image)resources.GetObject(StringTable.cd(-1594111861));
            this.toolStripButton5.ImageTransparentColor = Color.Magenta;
            this.toolStripButton5.Name = StringTable.cd(-1594111842);
            this.toolStripButton5.Size = new Size(43, 22);
            this.toolStripButton5.Text = StringTable.cd(-1594111761);
            this.toolStripButton5.Click += new EventHandler(this.OnAbortClick);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = StringTable.cd(-1594109143);
            this.toolStripSeparator6.Size = new Size(6, 25);
            // 
            // toolStripButton9
            // 
            this.toolStripButton9.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.toolStripButton9.Image = (Image)resources.GetObject(StringTable.cd(-1594111750));
            this.toolStripButton9.ImageTransparentColor = Color.Magenta;
            this.toolStripButton9.Name = StringTable.cd(-1594111793);
            this.toolStripButton9.Size = new Size(43, 22);
            this.toolStripButton9.Text = StringTable.cd(-1594111782);
            this.toolStripButton9.Click += new EventHandler(this.OnSearchClick);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = StringTable.cd(-1594109177);
            this.toolStripSeparator7.Size = new Size(6, 25);
            // 
            // toolStripButton3
            // 
            this.toolStripButton3.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.toolStripButton3.Image = (Image)resources.GetObject(StringTable.cd(-1594111964));
            this.toolStripButton3.ImageTransparentColor = Color.Magenta;
            this.toolStripButton3.Name = StringTable.cd(-1594111993);
            this.toolStripButton3.Size = new Size(52, 22);
            this.toolStripButton3.Text = StringTable.cd(-1594113061);
            this.toolStripButton3.Click += new EventHandler(this.OnAboutClick);
            // 
            // treeModules
            // 
            this.treeModules.BorderStyle = BorderStyle.None;
            this.treeModules.ContextMenuStrip = this.contextMenu;
            this.treeModules.Dock = DockStyle.Fill;
            this.treeModules.HideSelection = false;
            this.treeModules.ImageIndex = 4;
            this.treeModules.ImageList = this.imageList1;
            this.treeModules.Location = new Point(0, 25);
            this.treeModules.Name = StringTable.cd(-1594109155);
            this.treeModules.SelectedImageIndex = 4;
            this.treeModules.Size = new Size(880, 420);
            this.treeModules.TabIndex = 5;
            this.treeModules.Visible = false;
            this.treeModules.MouseDoubleClick += new MouseEventHandler(this.OnTreeDoubleClick);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = (ImageListStreamer)resources.GetObject(StringTable.cd(-1594111569));
            this.imageList1.TransparentColor = Color.Transparent;
            if (this.imageList1.Images.Count == 0) this.imageList1.Images.AddStrip(new Bitmap(160, 16)); // the stream's key is hidden: 10 blank icons
            this.imageList1.Images.SetKeyName(0, StringTable.cd(-1594111606));
            this.imageList1.Images.SetKeyName(1, StringTable.cd(-1594111586));
            this.imageList1.Images.SetKeyName(2, StringTable.cd(-1594111502));
            this.imageList1.Images.SetKeyName(3, StringTable.cd(-1594111549));
            this.imageList1.Images.SetKeyName(4, StringTable.cd(-1594111530));
            this.imageList1.Images.SetKeyName(5, StringTable.cd(-1594111742));
            this.imageList1.Images.SetKeyName(6, StringTable.cd(-1594111727));
            this.imageList1.Images.SetKeyName(7, StringTable.cd(-1594111647));
            this.imageList1.Images.SetKeyName(8, StringTable.cd(-1594111626));
            this.imageList1.Images.SetKeyName(9, StringTable.cd(-1594111676));
            // 
            // summaryListView
            // 
            this.summaryListView.BorderStyle = BorderStyle.None;
            this.summaryListView.Columns.AddRange(new ColumnHeader[]
            {
                this.columnSummaryObject,
                this.columnSummaryCost,
                this.columnSummaryRatio,
                this.columnSummarySize
            });
            this.summaryListView.Dock = DockStyle.Fill;
            this.summaryListView.FullRowSelect = true;
            this.summaryListView.HideSelection = false;
            this.summaryListView.Location = new Point(0, 25);
            this.summaryListView.MultiSelect = false;
            this.summaryListView.Name = StringTable.cd(-1594109074);
            this.summaryListView.Size = new Size(880, 420);
            this.summaryListView.TabIndex = 6;
            this.summaryListView.UseCompatibleStateImageBehavior = false;
            this.summaryListView.View = View.Details;
            this.summaryListView.VirtualMode = true;
            this.summaryListView.ColumnClick += new ColumnClickEventHandler(this.OnSummaryColumnClick);
            this.summaryListView.RetrieveVirtualItem += new RetrieveVirtualItemEventHandler(this.summaryListView_RetrieveVirtualItem);
            this.summaryListView.MouseDoubleClick += new MouseEventHandler(this.OnSummaryDoubleClick);
            // 
            // columnSummaryObject
            // 
            this.columnSummaryObject.Text = StringTable.cd(-1594110293);
            this.columnSummaryObject.Width = 398;
            // 
            // columnSummaryCost
            // 
            this.columnSummaryCost.Text = StringTable.cd(-1594109117);
            this.columnSummaryCost.TextAlign = HorizontalAlignment.Right;
            this.columnSummaryCost.Width = 112;
            // 
            // columnSummaryRatio
            // 
            this.columnSummaryRatio.Text = StringTable.cd(-1594109098);
            this.columnSummaryRatio.TextAlign = HorizontalAlignment.Right;
            this.columnSummaryRatio.Width = 80;
            // 
            // columnSummarySize
            // 
            this.columnSummarySize.Text = StringTable.cd(-1594109256);
            this.columnSummarySize.TextAlign = HorizontalAlignment.Right;
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.DefaultExt = StringTable.cd(-1594109295);
            this.saveFileDialog.Filter = StringTable.cd(-1594109281);
            this.saveFileDialog.Title = StringTable.cd(-1594110366);
            this.saveFileDialog.FileOk += new CancelEventHandler(this.OnIssuesSave);
            // 
            // IssuesWindow
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.summaryListView);
            this.Controls.Add(this.treeModules);
            this.Controls.Add(this.lvIssues);
            this.Controls.Add(this.toolStrip);
            this.Name = StringTable.cd(-1594109199);
            this.Size = new Size(880, 445);
            this.KeyDown += new KeyEventHandler(this.OnTreeKeyDown);
            this.contextMenu.ResumeLayout(false);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// These signatures match the methods they wrap, so Invoke can call those methods back on
        /// the UI thread with the original arguments.
        /// </summary>
        private delegate void LoadIssuesHandler(IEnumerable<Issue> issues);

        private delegate void ProgressHandler(bool visible, string stageName, int step, int steps);

        private delegate void ControlsEnabledHandler(bool enable);

        private delegate void StatusHandler(string status, Color color);
    }
}
