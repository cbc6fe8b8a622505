/*
 * Shows a modal dialog that filters a given list of database objects by a case-insensitive
 * substring of their object name and returns the row the user accepts. Find rebuilds the result
 * list and selects its first row. Up, Down, Home and End pressed in the text box move the list
 * selection. OK or a double-click stores the focused row's object in SelectedObject and closes
 * with DialogResult.OK, while Cancel closes through the form's CancelButton.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SqlCodeGuard.Core.Database;

namespace SqlCodeGuard.Addin
{
    public class FindObject : Form
    {
        /// <summary>
        /// The list given to the constructor; every Find scans all of it again.
        /// </summary>
        readonly IList<DatabaseObject> objects;
        IContainer components;
        Button find;
        Button okButton;
        Button cancelButton;
        ColumnHeader nameCh;
        ColumnHeader schemaCh;
        public ListView ResultsList;
        TextBox name;
        ImageList objectImages;

        public FindObject(IList<DatabaseObject> objs)
        {
            InitializeComponent();
            objects = objs;
        }

        /// <summary>
        /// Stays null unless a focused row with a non-null Tag was accepted, so callers should read
        /// it only after an OK result.
        /// </summary>
        public DatabaseObject SelectedObject { get; private set; }

        public void UpdateButtons()
        {
            okButton.Enabled = ResultsList.Items.Count > 0;
        }

        void FindObject_Load(object sender, EventArgs e)
        {
            // Removes the sample rows InitializeComponent adds, so the dialog opens empty and
            // UpdateButtons disables OK.
            ResultsList.Items.Clear();
            AcceptButton = find;
            UpdateButtons();
            name.Focus();
        }

        void nameTextChanged(object sender, EventArgs e)
        {
            // Any edit sets Enter back to Find, because a successful search makes Enter press OK.
            AcceptButton = find;
        }

        void findClicked(object sender, EventArgs e)
        {
            // Empty text matches every object, since Contains("") is true; "ord" matches both
            // "Orders" and "VendorOrd".
            string nameText = name.Text.ToLower();

            ResultsList.BeginUpdate();
            try
            {
                ResultsList.Items.Clear();
                foreach (DatabaseObject obj in objects)
                {
                    if (obj.Name.ObjectName.ToLower().Contains(nameText))
                    {
                        var item = new ListViewItem(new[] { obj.Name.SchemaName, obj.Name.ObjectName }) { Tag = obj, ImageIndex = WinformsDatabaseObjectHelper.GetImageIndex(obj) };
                        ResultsList.Items.Add(item);
                    }
                }

                if (ResultsList.Items.Count > 0)
                {
                    ResultsList.Items[0].Selected = true;
                    ResultsList.FocusedItem = ResultsList.Items[0];
                    ResultsList.FocusedItem.EnsureVisible();
                    // Once there are results, Enter accepts the preselected first row.
                    AcceptButton = okButton;
                }
            }
            finally
            {
                ResultsList.EndUpdate();
                UpdateButtons();
            }
        }

        void nameKeyDown(object sender, KeyEventArgs e)
        {
            // Modified keystrokes are left to the text box, for example Shift+Home for selecting
            // text.
            if (e.Alt || e.Control || e.Shift)
            {
                return;
            }

            // With no selection the index is -1: Down gives 0, while Up gives -2, which the range
            // check below rejects.
            int index = ResultsList.SelectedIndices.Count == 0 ? -1 : ResultsList.SelectedIndices[0];
            int nextIndex = index;

            switch (e.KeyCode)
            {
                case Keys.Up:
                    nextIndex--;
                    break;
                case Keys.Down:
                    nextIndex++;
                    break;
                case Keys.Home:
                    nextIndex = 0;
                    break;
                case Keys.End:
                    nextIndex = ResultsList.Items.Count - 1;
                    break;
                default:
                    return;
            }


            // At the ends nothing changes; with 3 rows and index 2, Down gives 3, which is out of
            // range.
            if (index != nextIndex && nextIndex >= 0 && nextIndex < ResultsList.Items.Count)
            {
                ResultsList.Items[nextIndex].Selected = true;
                ResultsList.FocusedItem = ResultsList.Items[nextIndex];
                ResultsList.FocusedItem.EnsureVisible();
            }

            // Reached only for the four navigation keys, so they never move the caret in the text
            // box, even at the ends of the list.
            e.SuppressKeyPress = true;
        }

        void okClicked(object sender, EventArgs e)
        {
            setFocusedItemAndClose();
        }

        void setFocusedItemAndClose()
        {
            // Uses the focused row rather than the selection; with no focused row the dialog stays
            // open.
            SelectedObject = ResultsList.FocusedItem == null ? null : (DatabaseObject)ResultsList.FocusedItem.Tag;
            if (SelectedObject == null)
            {
                return;
            }

            DialogResult = DialogResult.OK;
            Close();
        }

        void findObjectShown(object sender, EventArgs e)
        {
            // Focusing again once the form is visible, since the call made during Load can happen
            // before the text box can take focus.
            name.Focus();
        }

        void lvDoubleClicked(object sender, EventArgs e)
        {
            setFocusedItemAndClose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem(new string[] {
            "table",
            "test"}, 4);
            System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem(new string[] {
            "function",
            "testf"}, 5);
            System.Windows.Forms.ListViewItem listViewItem3 = new System.Windows.Forms.ListViewItem(new string[] {
            "procedure",
            "proc"}, 6);
            System.Windows.Forms.ListViewItem listViewItem4 = new System.Windows.Forms.ListViewItem(new string[] {
            "database",
            "db"}, 8);
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FindObject));
            this.ResultsList = new System.Windows.Forms.ListView();
            this.schemaCh = new System.Windows.Forms.ColumnHeader();
            this.nameCh = new System.Windows.Forms.ColumnHeader();
            this.objectImages = new System.Windows.Forms.ImageList(this.components);
            this.name = new System.Windows.Forms.TextBox();
            this.find = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // ResultsList
            // 
            this.ResultsList.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ResultsList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.schemaCh,
            this.nameCh});
            this.ResultsList.FullRowSelect = true;
            this.ResultsList.GridLines = true;
            this.ResultsList.HideSelection = false;
            this.ResultsList.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1,
            listViewItem2,
            listViewItem3,
            listViewItem4});
            this.ResultsList.Location = new System.Drawing.Point(1, 1);
            this.ResultsList.MultiSelect = false;
            this.ResultsList.Name = "lv";
            this.ResultsList.Size = new System.Drawing.Size(591, 239);
            this.ResultsList.SmallImageList = this.objectImages;
            this.ResultsList.TabIndex = 0;
            this.ResultsList.UseCompatibleStateImageBehavior = false;
            this.ResultsList.View = System.Windows.Forms.View.Details;
            this.ResultsList.DoubleClick += new System.EventHandler(this.lvDoubleClicked);
            // 
            // schemaCh
            // 
            this.schemaCh.Text = "Schema";
            this.schemaCh.Width = 84;
            // 
            // nameCh
            // 
            this.nameCh.Text = "Name";
            this.nameCh.Width = 473;
            // 
            // objectImages
            // 
            this.objectImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("objectImages.ImageStream")));
            this.objectImages.TransparentColor = System.Drawing.Color.Transparent;
            this.objectImages.Images.SetKeyName(0, "fk.png");
            this.objectImages.Images.SetKeyName(1, "index.png");
            this.objectImages.Images.SetKeyName(2, "pk.png");
            this.objectImages.Images.SetKeyName(3, "table column.png");
            this.objectImages.Images.SetKeyName(4, "table.png");
            this.objectImages.Images.SetKeyName(5, "udf_scalar.ico");
            this.objectImages.Images.SetKeyName(6, "udf_table.ico");
            this.objectImages.Images.SetKeyName(7, "udp.ico");
            this.objectImages.Images.SetKeyName(8, "view.png");
            // 
            // name
            // 
            this.name.Location = new System.Drawing.Point(1, 244);
            this.name.Name = "name";
            this.name.Size = new System.Drawing.Size(393, 20);
            this.name.TabIndex = 1;
            this.name.TextChanged += new System.EventHandler(this.nameTextChanged);
            this.name.KeyDown += new System.Windows.Forms.KeyEventHandler(this.nameKeyDown);
            // 
            // find
            // 
            this.find.Location = new System.Drawing.Point(396, 242);
            this.find.Name = "find";
            this.find.Size = new System.Drawing.Size(38, 23);
            this.find.TabIndex = 2;
            this.find.Text = "Find";
            this.find.UseVisualStyleBackColor = true;
            this.find.Click += new System.EventHandler(this.findClicked);
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(438, 242);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.okClicked);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(515, 242);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // FindObject
            // 
            this.AcceptButton = this.find;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(594, 266);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.find);
            this.Controls.Add(this.name);
            this.Controls.Add(this.ResultsList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FindObject";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Find Database Object";
            this.Load += new System.EventHandler(this.FindObject_Load);
            this.Shown += new System.EventHandler(this.findObjectShown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
