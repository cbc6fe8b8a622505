namespace SqlCodeGuard.Addin
{
    partial class Dependencies
    {
        #region Component Designer generated code

		/// <summary> 
        /// Требуемый метод поддержки конструктора - не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Dependencies));
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.lblStatus = new System.Windows.Forms.ToolStripLabel();
            this.ObjectTree = new System.Windows.Forms.TreeView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmiFindSelected = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.tsmiSelectReference = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.exportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.bAnalyzeAll = new System.Windows.Forms.ToolStripButton();
            this.bStop = new System.Windows.Forms.ToolStripButton();
            this.bAnalyze = new System.Windows.Forms.ToolStripButton();
            this.bLoad = new System.Windows.Forms.ToolStripButton();
            this.toolStrip.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.bAnalyzeAll,
            this.toolStripSeparator1,
            this.bStop,
            this.toolStripSeparator2,
            this.bAnalyze,
            this.toolStripSeparator4,
            this.bLoad,
            this.lblStatus});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(874, 25);
            this.toolStrip.TabIndex = 0;
            this.toolStrip.Text = "toolStrip";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
            // 
            // lblStatus
            // 
            this.lblStatus.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(38, 22);
            this.lblStatus.Text = "Ready";
            // 
            // ObjectTree
            // 
            this.ObjectTree.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ObjectTree.ContextMenuStrip = this.contextMenuStrip1;
            this.ObjectTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ObjectTree.ImageIndex = 5;
            this.ObjectTree.ImageList = this.imageList1;
            this.ObjectTree.Location = new System.Drawing.Point(0, 25);
            this.ObjectTree.Name = "ObjectTree";
            this.ObjectTree.SelectedImageIndex = 5;
            this.ObjectTree.Size = new System.Drawing.Size(874, 432);
            this.ObjectTree.TabIndex = 1;
            this.ObjectTree.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.trv_BeforeExpand);
            this.ObjectTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.trv_AfterSelect);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiFindSelected,
            this.toolStripSeparator5,
            this.tsmiSelectReference,
            this.toolStripSeparator6,
            this.exportToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(171, 82);
            // 
            // tsmiFindSelected
            // 
            this.tsmiFindSelected.Name = "tsmiFindSelected";
            this.tsmiFindSelected.Size = new System.Drawing.Size(170, 22);
            this.tsmiFindSelected.Text = "Find selected...";
            this.tsmiFindSelected.Click += new System.EventHandler(this.tsmiFindSelected_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(167, 6);
            // 
            // tsmiSelectReference
            // 
            this.tsmiSelectReference.Name = "tsmiSelectReference";
            this.tsmiSelectReference.Size = new System.Drawing.Size(170, 22);
            this.tsmiSelectReference.Text = "Select reference";
            this.tsmiSelectReference.Click += new System.EventHandler(this.tsmiSelectReference_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(167, 6);
            // 
            // exportToolStripMenuItem
            // 
            this.exportToolStripMenuItem.Name = "exportToolStripMenuItem";
            this.exportToolStripMenuItem.Size = new System.Drawing.Size(170, 22);
            this.exportToolStripMenuItem.Text = "Analyze";
            this.exportToolStripMenuItem.Click += new System.EventHandler(this.exportToolStripMenuItem_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Constraint.ico");
            this.imageList1.Images.SetKeyName(1, "ConstraintFK.ico");
            this.imageList1.Images.SetKeyName(2, "Image.ico");
            this.imageList1.Images.SetKeyName(3, "View.ico");
            this.imageList1.Images.SetKeyName(4, "Unknown.ico");
            this.imageList1.Images.SetKeyName(5, "Document.ico");
            this.imageList1.Images.SetKeyName(6, "XmlSchema.ico");
            this.imageList1.Images.SetKeyName(7, "Function.ico");
            this.imageList1.Images.SetKeyName(8, "Sequence.ico");
            this.imageList1.Images.SetKeyName(9, "Trigger.ico");
            // 
            // bAnalyzeAll
            // 
            this.bAnalyzeAll.Image = Resources2.GetAnalyzeAllImage();
            this.bAnalyzeAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bAnalyzeAll.Name = "bAnalyzeAll";
            this.bAnalyzeAll.Size = new System.Drawing.Size(118, 22);
            this.bAnalyzeAll.Text = "Analyze all objects";
            this.bAnalyzeAll.Click += new System.EventHandler(this.bAnalyzeAll_Click);
            // 
            // bStop
            // 
            this.bStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.bStop.Image = ((System.Drawing.Image)(resources.GetObject("bStop.Image")));
            this.bStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bStop.Name = "bStop";
            this.bStop.Size = new System.Drawing.Size(43, 22);
            this.bStop.Text = "&Stop";
            this.bStop.Click += new System.EventHandler(this.bStop_Click);
            // 
            // bAnalyze
            // 
            this.bAnalyze.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.bAnalyze.Image = ((System.Drawing.Image)(resources.GetObject("bAnalyze.Image")));
            this.bAnalyze.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bAnalyze.Name = "bAnalyze";
            this.bAnalyze.Size = new System.Drawing.Size(43, 22);
            this.bAnalyze.Text = "&Run";
            this.bAnalyze.Click += new System.EventHandler(this.bAnalyze_Click);
            // 
            // bLoad
            // 
            this.bLoad.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.bLoad.Image = ((System.Drawing.Image)(resources.GetObject("bLoad.Image")));
            this.bLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.bLoad.Name = "bLoad";
            this.bLoad.Size = new System.Drawing.Size(52, 22);
            this.bLoad.Text = "Reload";
            this.bLoad.Click += new System.EventHandler(this.bLoad_Click);
            // 
            // Dependencies
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ObjectTree);
            this.Controls.Add(this.toolStrip);
            this.Name = "Dependencies";
            this.Size = new System.Drawing.Size(874, 457);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary> 
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton bAnalyze;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton bStop;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton bLoad;
        internal System.Windows.Forms.TreeView ObjectTree;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton bAnalyzeAll;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ToolStripLabel lblStatus;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem tsmiFindSelected;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem tsmiSelectReference;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem exportToolStripMenuItem;
    }
}
