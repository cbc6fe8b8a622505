namespace SqlCodeGuard.Addin
{
  using System;
  using System.Windows.Forms;
  using System.Drawing;
  using EnvDTE;
  using SqlCodeGuard.Core;
  using SqlCodeGuard.Core.Formatters;
  using SqlCodeGuard.Parser.SqlServerParser;
  using SqlCodeGuard.Parser.XTree;

  /// <summary>
  /// Represents a tool window in Visual Studio.
  /// </summary>
  public class CodeOutline : UserControl
  {
    /// <summary>
    /// Window manager, that hosts this control.
    /// </summary>
    internal WindowManager Manager;

    /// <summary>
    /// Document, that was selected during last outline refresh operatione.
    /// </summary>
    internal EnvDTE.Document ActiveDocument;

    /// <summary>
    /// Window in which outline is loaded.
    /// </summary>
    internal Window ActiveWindow;

    private System.ComponentModel.IContainer components;
    private ToolStrip toolStrip;
    private TreeView treeView;
    private ToolStripButton refreshButton;
    private ToolStripSeparator toolStripSeparator;
    private ToolStripButton keysButton;

    /// <summary>
    /// Initializes a new instance of the <see cref="CodeOutline"/> class.
    /// </summary>
    public CodeOutline()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Fills the outline with parse results command.
    /// </summary>
    /// <param name="parsed">The parsed.</param>
    public void FillOutline(XNode parsed)
    {
      TreeNode root = new TreeNode();
      // Complexity figures become part of the node text that DrawNode colours.
      OutlineBuilder.IncludeComplexity = true;
      // Nodes are built under a detached root first, so the visible tree is replaced in one
      // update.
      OutlineBuilder.Execute(root, parsed);

      try
      {
        // BeginUpdate suppresses redrawing while the whole tree is rebuilt; the finally block
        // keeps it balanced if Add throws.
        this.treeView.BeginUpdate();
        this.treeView.Nodes.Clear();

        foreach (TreeNode node in root.Nodes)
        {
          this.treeView.Nodes.Add(node);
          // Only the top-level nodes are expanded; deeper levels stay collapsed.
          node.Expand();
        }
      }
      finally
      {
        this.treeView.EndUpdate();
      }
    }

    private void RefreshOutlineCommand(object sender, EventArgs e)
    {
      var textDocument = this.Manager.GetActiveTextDocument();

      if (textDocument == null)
      {
        // The document is not VS document and outline shouldn't be created for him
        return;
      }

      // Remembered so that later node selections go back to this document even after focus moves.
      this.ActiveDocument = this.Manager.Dte.Application.ActiveDocument;
      var startPoint = textDocument.StartPoint;
      var editPoint = textDocument.CreateEditPoint(startPoint);

      string documentText = editPoint.GetText(textDocument.EndPoint);

      // Tab size is passed so that parsed columns match the editor's display columns used in
      // SelectOutlineNode.
      SqlServerParser parser = new SqlServerParser { TabSize = textDocument.TabSize };
      XDocument parsed = parser.ParseDocument(documentText, 0);
      this.FillOutline(parsed);
    }

    /// <summary>
    /// Very simple auxiliary mechanism that provides coloring of code outline tree node values to highlight keywords and types.
    /// </summary>
    /// <param name="e">The <see cref="System.Windows.Forms.DrawTreeNodeEventArgs"/> instance containing the event data.</param>
    private void DrawNode(object s, DrawTreeNodeEventArgs e)
    {
      // Nodes that are not visible arrive with zero height; drawing them is skipped.
      if (e.Bounds.Height == 0)
        return;

      Font font = GetNodeFont(e.Node);
      string text = e.Node.Text != null ? e.Node.Text : string.Empty;
      Rectangle bounds = e.Bounds;

      // The brush created for the unselected case is disposed once the background is filled.
      Brush backgroundBrush = ((e.State & TreeNodeStates.Selected) != 0) ? SystemBrushes.Highlight : new SolidBrush(this.treeView.BackColor);
      e.Graphics.FillRectangle(backgroundBrush, bounds);
      if ((e.State & TreeNodeStates.Selected) == 0)
        backgroundBrush.Dispose();

      int offsetX = 0;
      string rest = text;
      while (rest != string.Empty)
      {
        string current;
        char type;
        int index = rest.IndexOfAny(new char[] { '\u0007', '\u0008' });
        // A marker at index 0 is not treated as a split, so the rest of the text, marker included,
        // is drawn as one default-coloured segment.
        if (index > 0)
        {
          current = rest.Substring(0, index);
          type = rest.Substring(index, 1)[0];
          rest = rest.Substring(index + 1);
        }
        else
        {
          current = rest;
          type = ' ';
          rest = string.Empty;
        }
        Color color;
        // When selected, all segments use the highlight text colour, whatever their marker.
        if ((e.State & TreeNodeStates.Selected) != 0)
        {
          color = SystemColors.HighlightText;
        }
        else
        {
          switch (type)
          {
            case '\u0007': color = Color.Blue; break;
            case '\u0008': color = Color.Fuchsia; break;
            default: color = SystemColors.ControlText; break;
          }
        }

        // Each segment is measured with the same flags used to draw it, so the segments line up
        // without gaps.
        Size size = TextRenderer.MeasureText(e.Graphics, current, font, Size.Empty, TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.TextBoxControl);
        TextRenderer.DrawText(e.Graphics, current, font, new Rectangle(bounds.X + offsetX, bounds.Y, size.Width, bounds.Height), color, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.TextBoxControl | TextFormatFlags.VerticalCenter);
        offsetX += size.Width;
      }

      if ((e.State & TreeNodeStates.Focused) != 0)
      {
        using (Pen focusPen = new Pen(Color.Black))
        {
          focusPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
          Rectangle focusBounds = new Rectangle(bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
          e.Graphics.DrawRectangle(focusPen, focusBounds);
        }
      }
    }

    /// <summary>
    /// Gets either tree node's original font or if it is null its parent original font
    /// </summary>
    /// <param name="node">A tree node</param>
    /// <returns>The tree node's original font or its parent's original font or the tree view font</returns>
    private static Font GetNodeFont(TreeNode node)
    {
      if (node == null)
        throw new ArgumentNullException("node");

      // Walks up the ancestors so a child inherits the nearest font set above it, falling back to
      // the tree view font.
      for (TreeNode parent = node; parent != null; parent = parent.Parent)
      {
        if (parent.NodeFont != null)
          return parent.NodeFont;
      }

      return node.TreeView.Font;
    }

    /// <summary>
    /// Instantly navigates cursor to the selected definition.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Windows.Forms.TreeViewEventArgs"/> instance containing the event data.</param>
    private void SelectOutlineNode(object sender, TreeViewEventArgs e)
    {
      try
      {
        RegionInfo region = e.Node.Tag as RegionInfo;
        // A coordinate of -1 means no position, so such nodes do not move the selection.
        if (region != null && region.StartX != -1 && region.StartY != -1 && region.EndX != -1 && region.EndY != -1)
        {
          // The outline can outlive its document; navigation is skipped once that document is
          // closed.
          if (this.Manager.IsDocumentOpen(this.ActiveDocument))
          {
            if (this.Manager.Dte.ActiveDocument != this.ActiveDocument)
            {
              this.ActiveDocument.Activate();
            }
            (this.ActiveDocument.Object(SqlCodeGuardEnvironment.TextDocumentKey) as TextDocument).Selection.MoveToDisplayColumn(region.StartY, region.StartX, false);
            (this.ActiveDocument.Object(SqlCodeGuardEnvironment.TextDocumentKey) as TextDocument).Selection.MoveToDisplayColumn(region.EndY, region.EndX + 1, true);
          }
        }
      }
      catch (Exception ex)
      {
        System.Diagnostics.Trace.WriteLine(ex.Message);
        SqlCodeGuardEnvironment.LogException(ex);
      }
    }

    /// <summary>
    /// Shows the additional addin commands window.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    private void ShowKeysCommand(object sender, EventArgs e)
    {
      AboutDialog.ShowAboutDialog();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CodeOutline));
      this.toolStrip = new ToolStrip();
      this.refreshButton = new ToolStripButton();
      this.toolStripSeparator = new ToolStripSeparator();
      this.keysButton = new ToolStripButton();
      this.treeView = new TreeView();
      this.toolStrip.SuspendLayout();
      this.SuspendLayout();
      // 
      // toolStrip
      // 
      this.toolStrip.Items.AddRange(new ToolStripItem[] {
        this.refreshButton,
        this.toolStripSeparator,
        this.keysButton});
      this.toolStrip.Location = new Point(0, 0);
      this.toolStrip.Name = "toolStrip";
      this.toolStrip.Size = new Size(910, 25);
      this.toolStrip.TabIndex = 0;
      this.toolStrip.Text = "toolStrip";
      // 
      // refreshButton
      // 
      this.refreshButton.Image = Resources2.GetRefreshImage();
      this.refreshButton.ImageTransparentColor = Color.Magenta;
      this.refreshButton.Name = "refreshButton";
      this.refreshButton.Size = new Size(88, 22);
      this.refreshButton.Text = "Refresh";
      this.refreshButton.Click += new EventHandler(this.RefreshOutlineCommand);
      // 
      // toolStripSeparator
      // 
      this.toolStripSeparator.Name = "toolStripSeparator";
      this.toolStripSeparator.Size = new Size(6, 25);
      // 
      // keysButton
      // 
      this.keysButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
      this.keysButton.Image = (Image)resources.GetObject("keysButton.Image");
      this.keysButton.ImageTransparentColor = Color.Magenta;
      this.keysButton.Name = "keysButton";
      this.keysButton.Size = new Size(52, 22);
      this.keysButton.Text = "Keys";
      this.keysButton.Click += new EventHandler(this.ShowKeysCommand);
      // 
      // treeView
      // 
      this.treeView.BorderStyle = BorderStyle.None;
      this.treeView.Dock = DockStyle.Fill;
      this.treeView.DrawMode = TreeViewDrawMode.OwnerDrawText;
      this.treeView.Location = new Point(0, 25);
      this.treeView.Name = "treeView";
      this.treeView.Size = new Size(910, 508);
      this.treeView.TabIndex = 1;
      this.treeView.DrawNode += new DrawTreeNodeEventHandler(this.DrawNode);
      this.treeView.AfterSelect += new TreeViewEventHandler(this.SelectOutlineNode);
      // 
      // CodeOutline
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.Controls.Add(this.treeView);
      this.Controls.Add(this.toolStrip);
      this.Name = "CodeOutline";
      this.Size = new Size(910, 533);
      this.toolStrip.ResumeLayout(false);
      this.toolStrip.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
