using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

internal sealed partial class AboutDialog
{
  /// <summary>
  /// Shows the About dialog modally (the Code Outline's Keys button and the Dependencies window's
  /// Reload button).
  /// </summary>
  internal static void ShowAboutDialog()
  {
    using (AboutDialog dialog = new AboutDialog())
    {
      dialog.ShowDialog();
    }
  }

  /// <summary>
  /// The product name the add-in's assembly carries.
  /// </summary>
  private static string GetProductTitle()
  {
    AssemblyProductAttribute product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(typeof(AboutDialog).Assembly, typeof(AssemblyProductAttribute));
    return product != null ? product.Product : typeof(AboutDialog).Assembly.GetName().Name;
  }

  private static string GetVersionString()
  {
    return typeof(AboutDialog).Assembly.GetName().Version.ToString();
  }

  /// <summary>
  /// When the add-in's assembly was built (its file's time).
  /// </summary>
  private static DateTime GetVersionDate()
  {
    return File.GetLastWriteTime(typeof(AboutDialog).Assembly.Location);
  }

  private void InitializeComponent()
  {
    this.pictureBox1 = new PictureBox();
    this.linkLabel1 = new LinkLabel();
    this.licenseLnkLbl = new LinkLabel();
    this.lblVersionData = new Label();
    this.lblVersionInfo = new Label();
    this.okBtn = new Button();
    this.aboutLabel = new Label();
    this.linkLabel2 = new LinkLabel();
    this.linkLabel3 = new LinkLabel();
    ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
    this.SuspendLayout();
    // 
    // pictureBox1
    // 
    this.pictureBox1.Location = new Point(12, 12);
    this.pictureBox1.Name = "pictureBox1";
    this.pictureBox1.Size = new Size(48, 48);
    this.pictureBox1.TabStop = false;
    // 
    // lblVersionInfo
    // 
    this.lblVersionInfo.AutoSize = true;
    this.lblVersionInfo.Location = new Point(72, 16);
    this.lblVersionInfo.Name = "lblVersionInfo";
    this.lblVersionInfo.Text = "Version:";
    // 
    // lblVersionData
    // 
    this.lblVersionData.AutoSize = true;
    this.lblVersionData.Location = new Point(130, 16);
    this.lblVersionData.Name = "lblVersionData";
    // 
    // aboutLabel
    // 
    this.aboutLabel.Location = new Point(72, 44);
    this.aboutLabel.Name = "aboutLabel";
    this.aboutLabel.Size = new Size(300, 40);
    // 
    // linkLabel1, licenseLnkLbl, linkLabel2, linkLabel3: the shipped links; their texts and targets
    // are not in the sources, so they stay hidden.
    // 
    this.linkLabel1.Name = "linkLabel1";
    this.linkLabel1.Visible = false;
    this.licenseLnkLbl.Name = "licenseLnkLbl";
    this.licenseLnkLbl.Visible = false;
    this.linkLabel2.Name = "linkLabel2";
    this.linkLabel2.Visible = false;
    this.linkLabel3.Name = "linkLabel3";
    this.linkLabel3.Visible = false;
    // 
    // okBtn
    // 
    this.okBtn.DialogResult = DialogResult.OK;
    this.okBtn.Location = new Point(297, 96);
    this.okBtn.Name = "okBtn";
    this.okBtn.Size = new Size(75, 23);
    this.okBtn.Text = "OK";
    // 
    // AboutDialog
    // 
    this.AcceptButton = this.okBtn;
    this.CancelButton = this.okBtn;
    this.ClientSize = new Size(384, 131);
    this.Controls.Add(this.pictureBox1);
    this.Controls.Add(this.lblVersionInfo);
    this.Controls.Add(this.lblVersionData);
    this.Controls.Add(this.aboutLabel);
    this.Controls.Add(this.linkLabel1);
    this.Controls.Add(this.licenseLnkLbl);
    this.Controls.Add(this.linkLabel2);
    this.Controls.Add(this.linkLabel3);
    this.Controls.Add(this.okBtn);
    this.FormBorderStyle = FormBorderStyle.FixedDialog;
    this.MaximizeBox = false;
    this.MinimizeBox = false;
    this.Name = "AboutDialog";
    this.ShowInTaskbar = false;
    this.StartPosition = FormStartPosition.CenterScreen;
    ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
    this.ResumeLayout(false);
    this.PerformLayout();
  }
}
