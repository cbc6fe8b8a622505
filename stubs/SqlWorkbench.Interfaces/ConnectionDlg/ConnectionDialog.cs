// Stand-in for SSMS's "Connect to Server" dialog (Microsoft.SqlServer.Management.UI.ConnectionDlg) and its
// server types (SqlWorkbench.Interfaces.Connection.IServerType, SqlServerType and the other kinds): the user
// picks the server type, server, authentication, login, password and database; Connect validates the choice by
// opening a connection, which the caller gets open. The connection info is kept in the field "ci" and shown
// by DoOneTimeInitialization, as SSMS's dialog does.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.SqlServer.Management.Smo.RegSvrEnum;
using SqlWorkbench.Interfaces.Connection;

namespace SqlWorkbench.Interfaces.Connection
{
    /// <summary>A kind of server the dialog connects to.</summary>
    public interface IServerType
    {
        Guid ServerType { get; }
    }
}

namespace Microsoft.SqlServer.Management.UI.ConnectionDlg
{
    /// <summary>The Database Engine.</summary>
    public sealed class SqlServerType : IServerType
    {
        public static readonly Guid ServerType = new Guid("3b2c56e8-2f02-4bd1-9f4c-9e7b3c0d5a11");

        Guid IServerType.ServerType
        {
            get { return ServerType; }
        }

        public override string ToString()
        {
            return "Database Engine";
        }
    }

    /// <summary>SQL Server Compact.</summary>
    public static class SqlServerCeType
    {
        public static readonly Guid ServerType = new Guid("a8c1f0d2-6a8e-4c5f-8b39-2f1d6e0c7b42");
    }

    /// <summary>Analysis Services.</summary>
    public static class OlapServerType
    {
        public static readonly Guid ServerType = new Guid("5d0e7a93-1c4b-4e6f-a2d8-7b9c3f1e8a53");
    }

    /// <summary>Reporting Services.</summary>
    public static class RSType
    {
        public static readonly Guid ServerType = new Guid("c4f9b2e1-8d3a-4a7c-9e05-6b1f2d8c3e64");
    }

    /// <summary>The "Connect to Server" dialog.</summary>
    public class ConnectionDialog : Form
    {
        private readonly List<IServerType> serverTypes = new List<IServerType>();
        private readonly ComboBox serverType = new ComboBox { Name = "serverType", DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox server = new TextBox { Name = "server" };
        private readonly ComboBox authentication = new ComboBox { Name = "authentication", DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly TextBox login = new TextBox { Name = "login" };
        private readonly TextBox password = new TextBox { Name = "password", UseSystemPasswordChar = true };
        /// <summary>
        /// The database is typed on the dialog's only page here, while SSMS asks for it on the
        /// Connection Properties tab behind the Options button.
        /// </summary>
        private readonly TextBox database = new TextBox { Name = "database" };
        private readonly Button connect = new Button { Name = "connect", Text = "Connect" };
        private readonly Button cancel = new Button { Name = "cancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
        private UIConnectionInfo ci;
        private IDbConnection opened;

        public ConnectionDialog()
        {
            Text = "Connect to Server";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(380, 250);
            MaximizeBox = MinimizeBox = false;
            authentication.Items.AddRange(new object[] { "Windows Authentication", "SQL Server Authentication" });
            int y = 15;
            foreach (KeyValuePair<string, Control> row in new Dictionary<string, Control>
                {
                    { "Server type:", serverType }, { "Server name:", server }, { "Authentication:", authentication },
                    { "Login:", login }, { "Password:", password }, { "Database:", database }
                })
            {
                Controls.Add(new Label { Text = row.Key, Location = new Point(15, y + 3), AutoSize = true });
                row.Value.SetBounds(130, y, 230, 22);
                Controls.Add(row.Value);
                y += 30;
            }
            connect.SetBounds(200, y + 5, 75, 26);
            cancel.SetBounds(285, y + 5, 75, 26);
            Controls.Add(connect);
            Controls.Add(cancel);
            AcceptButton = connect;
            CancelButton = cancel;
            authentication.SelectedIndexChanged += delegate { login.Enabled = password.Enabled = authentication.SelectedIndex == 1; };
            connect.Click += delegate { Connect(); };
        }

        /// <summary>Offers a kind of server.</summary>
        public void AddServer(IServerType type)
        {
            serverTypes.Add(type);
            serverType.Items.Add(type);
            serverType.SelectedIndex = 0;
        }

        /// <summary>
        /// Shows the dialog with the connection info given; on Connect, the info the user chose and the
        /// validated connection, left open; on Cancel, the info as it was and no connection.
        /// </summary>
        public DialogResult ShowDialogValidateConnection(IWin32Window owner, ref UIConnectionInfo connectionInfo, out IDbConnection connection)
        {
            ci = connectionInfo;
            DoOneTimeInitialization();
            opened = null;
            DialogResult result = ShowDialog(owner);
            connectionInfo = ci;
            connection = result == DialogResult.OK ? opened : null;
            return result;
        }

        /// <summary>Shows the connection info in the fields.</summary>
        private void DoOneTimeInitialization()
        {
            server.Text = ci.ServerName ?? string.Empty;
            authentication.SelectedIndex = ci.AuthenticationType == 1 ? 1 : 0;
            login.Text = ci.UserName ?? string.Empty;
            password.Text = ci.Password ?? string.Empty;
            database.Text = ci.AdvancedOptions["DATABASE"] ?? string.Empty;
        }

        private void Connect()
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                DataSource = server.Text,
                IntegratedSecurity = authentication.SelectedIndex == 0,
                ConnectTimeout = 15
            };
            if (authentication.SelectedIndex == 1)
            {
                builder.UserID = login.Text;
                builder.Password = password.Text;
            }
            if (database.Text.Length > 0)
            {
                builder.InitialCatalog = database.Text;
            }
            // Whatever server type is picked, this stub opens a SqlConnection to the server name;
            // the SSMS dialog connects to Analysis Services and Reporting Services over their own
            // protocols, not through SqlClient.
            SqlConnection connection = new SqlConnection(builder.ConnectionString);
            try
            {
                connection.Open();
            }
            catch (SqlException ex)
            {
                connection.Dispose();
                MessageBox.Show(this, ex.Message, "Cannot connect to " + server.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            ci.ServerName = server.Text;
            ci.ServerType = ((IServerType)serverType.SelectedItem).ServerType;
            ci.AuthenticationType = authentication.SelectedIndex;
            ci.UserName = builder.UserID;
            ci.Password = builder.Password;
            ci.AdvancedOptions["DATABASE"] = database.Text.Length > 0 ? database.Text : null;
            opened = connection;
            DialogResult = DialogResult.OK;
        }
    }
}
