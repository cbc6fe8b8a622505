/*
 * Shows the objects of an analysed database in a tree grouped by kind, and fills each object's
 * dependency branches the first time that branch is expanded. GetAnalyser creates one analyser on
 * first use, loads its settings and points its loading, module-processed and load-complete
 * callbacks back at this control so they drive the DTE status bar and the tree nodes. Calls from
 * other threads reach the UI through UpdateObject, ShowProgress, SetReady, SetTreeUpdating and
 * SetStatus, each of which re-invokes itself on the UI thread. Per-object nodes are stored in each
 * DatabaseObject's Tag, so UpdateObject and AddOutFakeReference attach children to those shared
 * nodes. RebuildTree and trv_BeforeExpand then place the shared nodes into the visible tree, while
 * unresolved external objects are kept in FakeObjects under their own top-level group.
 */
using EnvDTE;
using EnvDTE80;
using SqlCodeGuard.Core;
using SqlCodeGuard.Core.Database;
using SqlCodeGuard.Parser.XTree;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace SqlCodeGuard.Addin
{
	/// <summary>
	/// UserControl with database objects and dependencies
    /// </summary>
    public partial class Dependencies : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// WindowManager - AddIn manager
        /// </summary>
        internal WindowManager ShellManager;
        /// <summary>
        /// tool window in DTE
        /// </summary>
		internal Window ToolWindow;

		/// <summary>
		/// Created on demand by GetAnalyser; read it through that method so that settings and
		/// callbacks are in place before use.
		/// </summary>
		private CodeGuardAnalyser analyzer;
		/// <summary>
		/// Group nodes are created again on every RebuildTree call, so these references change
		/// after each rebuild.
		/// </summary>
		private TreeNode ndProcedures;
		private TreeNode ndFunctions;
		private TreeNode ndTables;
		private TreeNode ndViews;
		private TreeNode ndSequences;
		private TreeNode ndTriggers;
		/// <summary>
		/// Group for external objects; AddOutFakeReference writes into it, so RebuildTree must have
		/// run before references are updated.
		/// </summary>
		private TreeNode ndOuterObjects;
		/// <summary>
		/// True while no analysis is running; SetUIEnabled turns it into button, tree and menu
		/// state.
		/// </summary>
		private bool isReady = true;
		/// <summary>
		/// Keys are compared ignoring case under the current culture, so "dbo.T" and "DBO.t" share
		/// one entry. Because the list is sorted, AddOuterObjectsToTree adds outer objects in key
		/// order.
		/// </summary>
		internal readonly SortedList<string, DatabaseObject> FakeObjects = new SortedList<string, DatabaseObject>(StringComparer.CurrentCultureIgnoreCase);

		/// <summary>
		/// initialize ui components
		/// </summary>
        public Dependencies()
        {
            this.InitializeComponent();
            // Needs to run after InitializeComponent, because SetUIEnabled reads the buttons and
            // the tree and calls ObjectTree.EndUpdate.
            SetReady(true);
        }

        /// <summary>
        /// analyzer - wrapper
        /// </summary>
        /// <returns>analyzer</returns>
        internal CodeGuardAnalyser GetAnalyser()
        {
            // Only the first call loads settings and wires the callbacks; later calls return the
            // same instance.
            if (analyzer == null)
            {
                analyzer = new CodeGuardAnalyser();
                // The path is a plain concatenation with no separator added, so the settings
                // constant has to carry its own leading separator.
                string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Constants.SqlCodeGuardSettingsXml;
                // Copies the loaded values into the analyser's own settings object instead of
                // replacing that object.
                analyzer.Settings.CopyFrom(SqlCodeGuardSettings.Load(path));
				// The compression flag is process-wide environment state and is set once from the
				// settings of the first analyser.
				SqlCodeGuardEnvironment.UseCompressedContent = analyzer.Settings.UseCompression;
				// These three callbacks tie object loading, module analysis and load completion to
				// this control's tree and status bar.
				analyzer.Database.OnReadObject = OnObjectNodeCreated;
				analyzer.OnModuleProcessed = ReportIssueProgress;
				analyzer.Database.OnLoadComplete = OnLoadComplete;
            }
            return analyzer;
        }

		/// <summary>
		/// update tree nodes of an analyzed object on the ui thread
		/// </summary>
		/// <param name="databaseObject">analyzed database object</param>
		internal void UpdateObject(DatabaseObject databaseObject)
		{
			// Invoke blocks the calling thread until the update has finished on the UI thread.
			if (InvokeRequired)
			{
				Invoke(new UpdateObjectHandler(this.UpdateObject), databaseObject);
				return;
			}

			// Runs first because it resolves and replaces the object's References, which
			// UpdateReferences and later expansions then read.
			UpdateReferencedBy(databaseObject);
			UpdateReferences(databaseObject);
		}
		
		/// <summary>
		/// fill references nodes of database object
		/// </summary>
        /// <param name="databaseObject">database object</param>
		private void UpdateReferences(DatabaseObject databaseObject)
		{
			// An object with no parsed XML has no table usage to record.
			if (databaseObject.ParsedXml == null)
				return;

			// Each table the object uses is resolved in the object's own context. A table whose
			// Tag is still null gets its node set here, so the disposition nodes below exist.
			foreach (TableNodeInfo node in Utils.GetAllTables(databaseObject.ParsedXml))
			{
				DatabaseObject tableObject = GetAnalyser().Database.ResolveObject(node.Name, databaseObject, string.Empty);
				if (tableObject.Tag == null) WinformsDatabaseObjectHelper.CreateTreeviewNodes(tableObject);

				TreeNode tn = null;
				// Dispositions other than these four leave tn null, and that table usage adds
				// nothing.
				switch (node.Disposition)
				{
					case TableNodeDisposition.Delete:
						tn = ((tableObject.Tag as WinformsDatabaseObjectInfo).DeleteNode);
						break;
					case TableNodeDisposition.Insert:
						tn = ((tableObject.Tag as WinformsDatabaseObjectInfo).InsertNode);
						break;
					case TableNodeDisposition.Update:
						tn = ((tableObject.Tag as WinformsDatabaseObjectInfo).UpdateNode);
						break;
					case TableNodeDisposition.DDL:
						tn = ((tableObject.Tag as WinformsDatabaseObjectInfo).DDLNode);
						break;
				}

				// The child key is the two-part name, so each object appears once per disposition
				// node. For example, a procedure that deletes from table T in two statements adds
				// one child under T's delete node.
				if (tn != null && tn.Nodes.IndexOfKey(databaseObject.Name.TwoPartName) == -1)
				{
					tn = tn.Nodes.Add(databaseObject.Name.TwoPartName, databaseObject.Name.TwoPartName);
					tn.Tag = new TreeViewNodeInfo(databaseObject);
					tn.ImageIndex = WinformsDatabaseObjectHelper.GetImageIndex(databaseObject);
					tn.SelectedImageIndex = tn.ImageIndex;
				}
			}
		}

		/// <summary>
		/// fill referenced by nodes
		/// </summary>
        /// <param name="databaseObject">database object</param>
		private void UpdateReferencedBy(DatabaseObject databaseObject)
		{
			// Резолвим все References для объекта
			List<DatabaseObject> resolved = new List<DatabaseObject>(databaseObject.References.Count);
			// Each reference is resolved by name and type in the referencing object's context, so
			// a reference that was a bare name becomes the real object or a fake one.
			foreach (DatabaseObject objReference in databaseObject.References.Values)
			{
				resolved.Add(GetAnalyser().Database.ResolveObject(objReference.Name, databaseObject, objReference.Type));
			}
			// загружаем резолвнутые объекты в список References
			databaseObject.References.Clear();
			// When two references resolve to the same full name, only the first one is kept.
			foreach (DatabaseObject objReference in resolved)
			{
				if (!databaseObject.References.ContainsKey(objReference.Name.ToString()))
				{
					databaseObject.References.Add(objReference.Name.ToString(), objReference);
				}
			}

			// Walks a sorted copy of References, so referenced-by entries are added in name order.
			foreach (DatabaseObject dbObject in
				new SortedList<string, DatabaseObject>(databaseObject.References).Values)
			{
				// Unresolved objects are shown under the outer group instead of receiving a
				// referenced-by node.
				if (dbObject.IsFake)
				{
					AddOutFakeReference(dbObject.Name, databaseObject, dbObject.Type);
				}
				else if (!dbObject.ReferencedBy.Contains(databaseObject.Name.ToString()))
				{
					// .. если такой информации у вызываемого объекта еще небыло
					dbObject.ReferencedBy.Add(databaseObject.Name.ToString());
					// The ReferencedBy list guards this step, so the referencing object is added
					// only once under each target's referenced-by node.
					TreeNode tn = new TreeNode(databaseObject.Name.TwoPartName);
					tn.ImageIndex = WinformsDatabaseObjectHelper.GetImageIndex(databaseObject);
					tn.Tag = new TreeViewNodeInfo(databaseObject);
					tn.SelectedImageIndex = tn.ImageIndex;
					(dbObject.Tag as WinformsDatabaseObjectInfo).ReferencedByNode.Nodes.Add(tn);
				}
			}
		}
		
		/// <summary>
		/// fill references and out fake nodes
		/// </summary>
        /// <param name="objName">database object name</param>
        /// <param name="sqlmodule">database object</param>
        /// <param name="objType">database object type</param>
		private void AddOutFakeReference(TSqlObjectName objName, DatabaseObject sqlmodule, string objType)
		{
			// Shared fake object for this external name, either new or taken from FakeObjects.
			DatabaseObject fakeObject;

            // Looks up the external name by objName.ToString() before creating a new fake object.
            if (!FakeObjects.ContainsKey(objName.ToString()))
            {
                // The new name keeps the database, schema and object parts and sets the first part
                // to an empty string.
                fakeObject = new DatabaseObject(new TSqlObjectName(string.Empty, objName.DatabaseName, objName.SchemaName, objName.ObjectName), objType, string.Empty, GetAnalyser().Database, true);
                WinformsDatabaseObjectHelper.CreateTreeviewNodes(fakeObject);
                // The new entry is stored under a key built from a resource format string and the
                // name.
                FakeObjects.Add(string.Format(Strings.DependenciesView_AddOutFakeReference, objName), fakeObject);
            }
            else
            {
                fakeObject = FakeObjects[objName.ToString()];
            }
            // Для внешнего объекта - если его нет верхнем уровне дерева , то добавим
			if (!ndOuterObjects.Nodes.Contains(WinformsDatabaseObjectHelper.Node(fakeObject)))
            {
                // Add returns the index of the new node, which is used here to fetch that node and
                // set its icon.
                TreeNode tn = ndOuterObjects.Nodes[ndOuterObjects.Nodes.Add(WinformsDatabaseObjectHelper.Node(fakeObject))];
				tn.ImageIndex = WinformsDatabaseObjectHelper.GetImageIndex(fakeObject);
				tn.SelectedImageIndex = tn.ImageIndex;
			}

            //Для внешнего объекта - добавим в ReferencedBy текущий объект
            if (!fakeObject.ReferencedBy.Contains(sqlmodule.Name.ToString()))
            {
                // Records the referencing module on the fake object once, and adds a matching node
                // under its referenced-by branch with a tag so that menu actions work on it.
                fakeObject.ReferencedBy.Add(sqlmodule.Name.ToString());
                TreeNode tn = (fakeObject.Tag as WinformsDatabaseObjectInfo).ReferencedByNode.Nodes.Add(sqlmodule.Name.TwoPartName);
				tn.ImageIndex = WinformsDatabaseObjectHelper.GetImageIndex(sqlmodule);
				tn.SelectedImageIndex = tn.ImageIndex;
                TreeViewNodeInfo info = new TreeViewNodeInfo(sqlmodule);
                tn.Tag = info;
            }
        }

        /// <summary>
        /// fill content of tv nodes with objects
        /// </summary>
		internal void RefreshTree()
		{
			// Tree rebuilds have to run on the UI thread; callers from other threads are
			// marshalled and blocked until the rebuild is done.
			if (this.InvokeRequired)
			{
				Invoke(new MethodInvoker(this.RebuildTree));
				return;
			}

			RebuildTree();
		}

		/// <summary>
		/// fill content of tv nodes with objects
		/// </summary>
		internal void RebuildTree()
		{
			// EndUpdate sits in finally so that tree painting resumes even if building the tree
			// throws.
			try
			{
				ObjectTree.BeginUpdate();
				// Clearing drops only the old group nodes; object nodes are reused from each
				// object's Tag.
				ObjectTree.Nodes.Clear();
				ndProcedures = ObjectTree.Nodes.Add(Strings.Dependencies_CommonProceduresGroupName);
				ndFunctions = ObjectTree.Nodes.Add(Strings.Dependencies_CommonFunctionsGroupName);
				ndTables = ObjectTree.Nodes.Add(Strings.Dependencies_CommonTablesGroupName);
				ndViews = ObjectTree.Nodes.Add(Strings.Dependencies_CommonViewsGroupName);
				ndSequences = ObjectTree.Nodes.Add(Strings.Dependencies_CommonSequencesGroupName);
				ndTriggers = ObjectTree.Nodes.Add(Strings.Dependencies_CommonTriggersGroupName);
				TreeNode ndOther = ObjectTree.Nodes.Add(Strings.Dependencies_CommonObjectsGroupName);
				ndOuterObjects = ObjectTree.Nodes.Add(Strings.Dependencies_CommonClarificationGroupName);

				// Counts objects placed so far, used only to throttle progress messages.
				int dbObjectPosition = 0;
				// A sorted copy of the object map, so objects inside each group appear in key
				// order.
				SortedList<string, DatabaseObject> sortedObjects = new SortedList<string, DatabaseObject>(GetAnalyser().Database.Objects);
				foreach (DatabaseObject obj in sortedObjects.Values)
				{
					// The object's type string chooses its group; types not listed here go to the
					// generic objects group.
					switch (obj.Type)
					{
						case SqlTypes.StoredProcedure:
						case SqlTypes.ExtProcedure:
							ndProcedures.Nodes.Add(WinformsDatabaseObjectHelper.Node(obj));
							break;
						case SqlTypes.Table:
							ndTables.Nodes.Add(WinformsDatabaseObjectHelper.Node(obj));
							break;
						case SqlTypes.View:
							ndViews.Nodes.Add(WinformsDatabaseObjectHelper.Node(obj));
							break;
						case SqlTypes.Sequence:
							ndSequences.Nodes.Add(WinformsDatabaseObjectHelper.Node(obj));
							break;
						case SqlTypes.Trigger:
							ndTriggers.Nodes.Add(WinformsDatabaseObjectHelper.Node(obj));
							break;
						case SqlTypes.UserDefinedFunction:
						// These literal type strings are grouped with user-defined functions.
						case "FUNCTION":
						case "AF":
						case "FN":
						case "FS":
						case "FT":
							ndFunctions.Nodes.Add(WinformsDatabaseObjectHelper.Node(obj));
							break;
						default:
							ndOther.Nodes.Add(WinformsDatabaseObjectHelper.Node(obj));
							break;
					}
					dbObjectPosition++;
					// Reports every hundredth object; with 250 objects, progress is shown at 100
					// and 200.
					if (dbObjectPosition % 100 == 0)
					{
						ShowProgress(true, Strings.DependenciesView_FillTree_LoadingLayout, GetAnalyser().Database.Objects.Count, dbObjectPosition);
					}
				}

				// Outer objects are added after the main loop. AddOuterObjectsToTree clears
				// ndOuterObjects first, so calling RebuildTree again does not duplicate them.
				AddOuterObjectsToTree();

				// Only the objects and triggers groups are removed when empty; the other groups
				// stay even with no children.
				if (ndOther.Nodes.Count == 0) ndOther.Remove();
				if (ndTriggers.Nodes.Count == 0) ndTriggers.Remove();
			}
			finally
			{
				ObjectTree.EndUpdate();
			}
		}

		/// <summary>
		/// adding outers tv nodes with objects
		/// </summary>
		private void AddOuterObjectsToTree()
		{
			// Adds each fake object's shared main node in FakeObjects key order; it depends on
			// ndOuterObjects having been created by RebuildTree.
			ndOuterObjects.Nodes.Clear();
			// заполняем лист нового уровня
			foreach (string s in FakeObjects.Keys)
			{
				ndOuterObjects.Nodes.Add((FakeObjects[s].Tag as WinformsDatabaseObjectInfo).Node);
			}
		}

		/// <summary>
		/// show status string
		/// </summary>
		/// <param name="name">message</param>
		internal void ShowStatus(string name)
		{
			// Clears the progress bar and shows only the text.
			ShowProgress(false, name, 0, 0);
		}

		/// <summary>
		/// show status string
		/// </summary>
		/// <param name="progress">set progress</param>
		/// <param name="name">message</param>
		/// <param name="total">total objects</param>
		/// <param name="current">current object</param>
		internal void ShowProgress(bool progress, string name, int total, int current)
		{
			// The DTE status bar belongs to the UI thread, so calls from other threads are
			// marshalled here first.
			if (this.InvokeRequired)
			{
				Invoke(new ShowProgressHandler(this.ShowProgress), progress, name, total, current);
				return;
			}

			// DTE takes the completed amount before the total, which is the reverse of this
			// method's parameter order.
			ShellManager.Dte.StatusBar.Progress(progress, name, current, total);
		}

		/// <summary>
		/// begin/end updating treeview
		/// </summary>
		/// <param name="beginUpdate">true to begin, false to end</param>
		internal void SetTreeUpdating(bool beginUpdate)
		{
			// Calls have to come in pairs, because every BeginUpdate needs a matching EndUpdate
			// before the tree repaints.
			if (this.InvokeRequired)
			{
				Invoke(new SetTreeUpdatingHandler(this.SetTreeUpdating), beginUpdate);
				return;
			}

			if (beginUpdate)
				ObjectTree.BeginUpdate();
			else
				ObjectTree.EndUpdate();
		}

		/// <summary>
		/// reset status bar after loading
		/// </summary>
		public void OnLoadComplete()
		{
			// Runs when the database finishes loading and puts the status bar back to a plain
			// "Ready" text.
			this.ShowProgress(false, "Ready", 0, 0);
		}

		/// <summary>
		/// database object loading callback
		/// </summary>
		/// <param name="database">database</param>
        /// <param name="sqlmodule">database object</param>
        /// <param name="total">total objects</param>
        /// <param name="current">current object</param>
		internal void OnObjectNodeCreated(Database database, DatabaseObject sqlmodule, int total, int current)
		{
			// Creates the object's shared node set as each object is read. The node text is the
			// two-part name when the object's database matches the loaded one ignoring case, and
			// the three-part name otherwise.
			WinformsDatabaseObjectHelper.CreateTreeviewNodes(sqlmodule);

			(sqlmodule.Tag as WinformsDatabaseObjectInfo).Node.Text = sqlmodule.Name.DatabaseName.Equals(GetAnalyser().Database.Name, StringComparison.CurrentCultureIgnoreCase) ? sqlmodule.Name.TwoPartName : sqlmodule.Name.ThreePartName;
            // Reports every tenth object; for example, object 30 of 95 updates the status bar and
            // object 31 does not.
            if (current % 10 == 0)
            {
                this.ShowProgress(true, string.Format(Strings.DependenciesView_ObjectLoaded_Message, current, total), total, current);
            }
        }

        /// <summary>
        /// database object analyzed
        /// </summary>
        /// <param name="sqlmodule">database object</param>
        /// <param name="current">current object</param>
        /// <param name="total">total</param>
		internal void ReportIssueProgress(DatabaseObject sqlmodule, int current, int total)
		{
            // Reports every tenth analysed module; the message also carries the analyser's current
            // issue count.
            if (current % 10 == 0)
            {
                this.ShowProgress(true, string.Format(Strings.DependenciesView_ObjectProcessed_Message, current, total, GetAnalyser().IssueList.Count), total, current);
            }
        }

		/// <summary>
        /// set ready state of the ui
        /// </summary>
        /// <param name="ready">true if ready</param>
        internal void SetReady(bool ready)
        {
            if (this.InvokeRequired)
            {
                Invoke(new SetReadyHandler(this.SetReady), ready);
                return;
            }

            // The flag is stored before SetUIEnabled reads it.
            isReady = ready;
            SetUIEnabled();
        }

		/// <summary>
		/// update ui: if ready not analyzing, else analyzing now
		/// </summary>
        void SetUIEnabled()
        {
            // Not ready starts a tree update and ready ends it, so SetReady(false) followed by
            // SetReady(true) makes one matched pair.
            if (isReady)
				ObjectTree.EndUpdate();
            else
                ObjectTree.BeginUpdate();

            // Run buttons are enabled only when ready, and Stop only while an analysis is running.
            bAnalyze.Enabled = isReady;
			bAnalyzeAll.Enabled = isReady;
            bStop.Enabled = !isReady;
            ObjectTree.Enabled = isReady;
            // With no selected node, the context menu items keep their previous enabled state.
            var node = ObjectTree.SelectedNode;
            if (node != null)
			{
				// Finding needs a node at least two levels deep, meaning a child of an object
				// node, while selecting a reference only needs a node with a parent.
				tsmiFindSelected.Enabled = node.Parent != null && node.Parent.Parent != null;
				tsmiSelectReference.Enabled = node.Parent != null;
			}
		}

        /// <summary>
        /// abort analysis
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">args</param>
		private void bStop_Click(object sender, EventArgs e)
		{
            // Only asks the analyser to abort; Stop is disabled at once and enabled again only
            // through SetReady.
            GetAnalyser().RequestAbort();
			bStop.Enabled = false;
        }

		/// <summary>
		/// refresh nodes
		/// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">args</param>
		private void trv_BeforeExpand(object sender, TreeViewCancelEventArgs e)
		{
			// Top-level group nodes already hold their children and expand unchanged.
			if (e.Node.Level == 0)
				return;
			// Skips the node whose text is the loading message.
			if (e.Node.Text.Equals(Strings.DependenciesView_References_LoadingMessage))
				return;

			// Nodes with no tag are plain grouping nodes. Their children are cleared on expand
			// rather than filled.
			if (e.Node.Tag == null)
			{
				e.Node.Nodes.Clear();
				return;
			}

			// Filled keeps a node from being rebuilt on every expand; once set, the children stay
			// as they were first built.
			if ((e.Node.Tag as TreeViewNodeInfo).Filled)
				return;

			try
			{
				DatabaseObject sqlmodule = (e.Node.Tag as TreeViewNodeInfo).sqlmodule;
				// Placeholder children carry a TreeViewNodeInfo with no object, and nothing is
				// filled for them.
				if (sqlmodule == null)
				{
					return;
				}

				this.ShowStatus(string.Format(Strings.DependenciesView_BeforeExpand_LoadingReferences, sqlmodule.Name));
				this.Cursor = Cursors.WaitCursor;
				ObjectTree.BeginUpdate();

				(e.Node.Tag as TreeViewNodeInfo).Filled = true;
				e.Node.Nodes.Clear();
				// Only object nodes directly under a group get the referenced-by branch, and only
				// tables, views and sequences get the insert, update, delete and DDL branches as
				// well.
				if (e.Node.Level <= 1)
				{
					e.Node.Nodes.Add((sqlmodule.Tag as WinformsDatabaseObjectInfo).ReferencedByNode);
					if (sqlmodule.Type == SqlTypes.Table || sqlmodule.Type == SqlTypes.View || sqlmodule.Type == SqlTypes.Sequence)
					{
						e.Node.Nodes.Add((sqlmodule.Tag as WinformsDatabaseObjectInfo).InsertNode);
						e.Node.Nodes.Add((sqlmodule.Tag as WinformsDatabaseObjectInfo).UpdateNode);
						e.Node.Nodes.Add((sqlmodule.Tag as WinformsDatabaseObjectInfo).DeleteNode);
						e.Node.Nodes.Add((sqlmodule.Tag as WinformsDatabaseObjectInfo).DDLNode);
					}
				}

				if (sqlmodule.References != null)
				{
					// Each reference becomes a child node with its own placeholder, so it shows an
					// expand arrow and is filled only when opened.
					foreach (DatabaseObject dbObject in new SortedList<string, DatabaseObject>(sqlmodule.References).Values)
					{
						// Counts the ancestors, starting from the parent and not the node itself,
						// whose object has the reference's two-part name. For the chain A→B→A,
						// expanding the deepest B finds A once above B and twice above the next A,
						// so cycles stop after a name appears twice.
						int occurrences = 0;
						TreeNode tnParent = e.Node.Parent;
						while (tnParent != null)
						{
							if (tnParent.Tag != null && (tnParent.Tag as TreeViewNodeInfo).sqlmodule.Name.TwoPartName.Equals(dbObject.Name.TwoPartName, StringComparison.CurrentCultureIgnoreCase))
								occurrences++;

							tnParent = tnParent.Parent;
						}
						if (occurrences <= 1)
						{
							// Uses the two-part name for objects in the loaded database and the
							// three-part name for other databases.
							TreeNode referenceNode = e.Node.Nodes.Add(dbObject.Name.DatabaseName.Equals(GetAnalyser().Database.Name, StringComparison.CurrentCultureIgnoreCase) ? dbObject.Name.TwoPartName : dbObject.Name.ThreePartName);
							referenceNode.ImageIndex = WinformsDatabaseObjectHelper.GetImageIndex(dbObject);
							referenceNode.SelectedImageIndex = referenceNode.ImageIndex;
							TreeNode tn = referenceNode.Nodes.Add(Strings.DependenciesView_BeforeExpand_LoadingReferencesPlaceHolder);
							// The placeholder's empty TreeViewNodeInfo is what the null-object
							// check above relies on.
							tn.Tag = new TreeViewNodeInfo(null);
							referenceNode.Tag = new TreeViewNodeInfo(dbObject);
						}
					}
				}
			}
			finally
			{
				// Restores painting, the cursor and the status text even when filling fails
				// partway.
				ObjectTree.EndUpdate();
				this.Cursor = Cursors.Default;
				this.ShowStatus("Ready");
			}
        }

        /// <summary>
        /// reload
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">args</param>
        private void bLoad_Click(object sender, EventArgs e)
		{
            // Creates the analyser if needed, then only shows the about dialog.
            GetAnalyser();
			AboutDialog.ShowAboutDialog();
		}

        /// <summary>
        /// find object
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">args</param>
        private void bAnalyze_Click(object sender, EventArgs e)
		{
			// The Run button opens the find dialog instead of starting analysis.
			ShowFindDialog();
        }

        /// <summary>
        /// select node - find object with finder
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">args</param>
        void tsmiFindSelected_Click(object sender, EventArgs e)
		{
			// Jumps from any tagged node, such as a reference deep in the tree, to that object's
			// entry under its group.
			if (ObjectTree.SelectedNode != null && ObjectTree.SelectedNode.Tag is TreeViewNodeInfo)
				SelectInTreeView((ObjectTree.SelectedNode.Tag as TreeViewNodeInfo).sqlmodule.Name.ThreePartName);
		}

        /// <summary>
        /// full analyze
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">args</param>
        private void bAnalyzeAll_Click(object sender, EventArgs e)
        {
            // Full analysis is delegated to the shell manager.
            ShellManager.StartDatabaseAnalysis();
        }

        /// <summary>
        /// find analyzed object
        /// </summary>
        internal void ShowFindDialog()
        {
            // The dialog gets a list copy of all objects, not the database map itself.
            List<DatabaseObject> all = new List<DatabaseObject>();
            foreach (DatabaseObject db in GetAnalyser().Database.Objects.Values)
            {
                all.Add(db);
            }

			using (FindObject findDialog = new FindObject(all))
			{
				// Shares the tree's image list so that result icons use the same indexes as tree
				// nodes.
				findDialog.ResultsList.SmallImageList = imageList1;
				// Cancelling leaves the selection unchanged.
				if (findDialog.ShowDialog(this) != DialogResult.OK)
					return;
				SelectInTreeView(findDialog.SelectedObject.Name.ThreePartName);
			}
        }

		/// <summary>
		/// select analyzed object in TreeView
		/// </summary>
		/// <param name="qualifiedName">object name</param>
		void SelectInTreeView(string qualifiedName)
		{
			// Searches only the second level, meaning objects directly under groups, using an
			// exact case-sensitive name match; with no match, nothing is selected.
			foreach (TreeNode nodeLevel1 in ObjectTree.Nodes)
			{
				foreach (TreeNode nodeLevel2 in nodeLevel1.Nodes)
				{
					if (nodeLevel2.Tag != null && nodeLevel2.Tag is TreeViewNodeInfo && (nodeLevel2.Tag as TreeViewNodeInfo).sqlmodule.Name.ThreePartName.Equals(qualifiedName))
					{
						ObjectTree.SelectedNode = nodeLevel2;
						ObjectTree.SelectedNode.EnsureVisible();
						ObjectTree.Focus();
						return;
					}
				}
			}
		}

		/// <summary>
		/// open selected object
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">args</param>
		private void tsmiSelectReference_Click(object sender, EventArgs e)
        {
            // Opens the selected node's object in a document through the shell manager.
            if (ObjectTree.SelectedNode != null && ObjectTree.SelectedNode.Tag is TreeViewNodeInfo)
            {
                ShellManager.OpenObjectDocument((ObjectTree.SelectedNode.Tag as TreeViewNodeInfo).sqlmodule);
            }
        }

        /// <summary>
        /// update ui state on selection
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">args</param>
        private void trv_AfterSelect(object sender, TreeViewEventArgs e)
        {
			// Menu item state depends on how deep the selected node is, so it is recomputed on
			// every selection.
			SetUIEnabled();
        }

		/// <summary>
		/// export analyzed objects
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">args</param>
		private void exportToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				// Builds XML-like text by hand, with one element per object named after its type,
				// and opens it in a new editor.
				StringBuilder sb = new StringBuilder(Strings.References_XmlHeader);
				sb.AppendLine();
				foreach (DatabaseObject dbObject in GetAnalyser().Database.Objects.Values)
				{
					// Objects with no references are written as self-closing elements.
					if (dbObject.References.Count == 0)
					{
						sb.AppendFormat("\r\n\t<{0} name=\"{1}\" unparsed=\"{2}\"/>", dbObject.Type, dbObject.Name.TwoPartName, dbObject.HaveUnparsed ? Strings.XmlTrue : string.Empty);
						continue;
					}
					sb.AppendFormat("\r\n\t<{0} name=\"{1}\" unparsed=\"{2}\">", dbObject.Type, dbObject.Name.TwoPartName, dbObject.HaveUnparsed ? Strings.XmlTrue : string.Empty);
					foreach (DatabaseObject refDbObject in dbObject.References.Values)
					{
						// Each reference lists its type, its two- or three-part name, and an outer
						// flag for fake objects.
						sb.AppendFormat("\r\n\t\t<reference type=\"{0}\" name=\"{1}\" outer=\"{2}\"/>", refDbObject.Type, (refDbObject.Name.DatabaseName.Equals(GetAnalyser().Database.Name, StringComparison.CurrentCultureIgnoreCase) ? refDbObject.Name.TwoPartName : refDbObject.Name.ThreePartName), (refDbObject.IsFake ? Strings.XmlTrue : string.Empty));
					}
					// Closes the object element, which is named after the object's type.
					sb.AppendLine(@"
	</" + dbObject.Type + ">");
				}
				sb.AppendLine("</Dependencies>");

				ShellManager.CreateNewEditor(sb.ToString());
			}
			catch (Exception ex)
			{
				// Failures are traced, logged and shown in a message box, and no editor is opened.
				Trace.WriteLine(ex.Message);
				Trace.WriteLine(ex.StackTrace);
				SqlCodeGuardEnvironment.LogException(ex);
				MessageBox.Show(Strings.Dependencies_ExportErrorMessageBoxText + ex.Message, Strings.Dependencies_ExportErrorMessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}

		/// <summary>
		/// update status string
		/// </summary>
		/// <param name="text">message</param>
		/// <param name="annotationColor">message color</param>
        internal void SetStatus(string text, Color annotationColor)
        {
			// Updates the toolbar status label, marshalling to the UI thread when called from
			// another thread.
			if (this.InvokeRequired)
			{
				this.Invoke(new SetStatusHandler(this.SetStatus), text, annotationColor);
				return;
			}
			
			lblStatus.Text = text;
			lblStatus.ForeColor = annotationColor;
		}

		/// <summary>
		/// These delegates let the matching methods pass their own arguments through
		/// Control.Invoke.
		/// </summary>
		private delegate void SetTreeUpdatingHandler(bool value);
		private delegate void ShowProgressHandler(bool progress, string name, int total, int current);
		private delegate void SetReadyHandler(bool value);
		private delegate void UpdateObjectHandler(DatabaseObject databaseObject);
		private delegate void SetStatusHandler(string text, Color annotationColor);
	}
}
