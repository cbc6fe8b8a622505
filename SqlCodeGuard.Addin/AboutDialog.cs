/*
 * Shows the add-in's About form: its title and version label are filled in when it is built, and
 * its designer components are released on disposal.
 */
using System.Windows.Forms;
using System.ComponentModel;

internal sealed partial class AboutDialog : Form
{
  private IContainer components;
  private PictureBox pictureBox1;
  private LinkLabel linkLabel1;
  private LinkLabel licenseLnkLbl;
  private Label lblVersionData;
  private Label lblVersionInfo;
  private Button okBtn;
  private Label aboutLabel;
  private LinkLabel linkLabel2;
  private LinkLabel linkLabel3;

  public AboutDialog()
  {
    // This must run first, because the label fields assigned below are created inside this call.
    this.InitializeComponent();
    this.Text = string.Format("About {0} Addin", GetProductTitle());
    this.lblVersionData.Text = GetVersionString();
    this.aboutLabel.Text = string.Format("Press F8 to see all available keyboard shortcuts", GetVersionDate());
  }


  protected override void Dispose(bool disposing)
  {
    // Components are released only on explicit disposal, not during finalization.
    if (disposing && this.components != null)
      this.components.Dispose();
    base.Dispose(disposing);
  }
}
