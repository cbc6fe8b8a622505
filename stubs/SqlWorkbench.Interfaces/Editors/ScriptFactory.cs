// Stand-in for SSMS's ScriptFactory (Microsoft.SqlServer.Management.UI.VSIntegration.Editors): it opens a new
// query window from a template as SSMS does, through the project it is given (the name comes from the
// project's GenerateUniqueItemName, the document from its AddItem cloning the template), then connects the
// window's query editor.
using System;
using Microsoft.SqlServer.Management.Smo.RegSvrEnum;
using Microsoft.VisualStudio.Shell.Interop;
using SqlWorkbench.StandIn;

namespace Microsoft.SqlServer.Management.UI.VSIntegration.Editors
{
    /// <summary>Creates SSMS's query windows.</summary>
    public sealed class ScriptFactory
    {
        private static readonly ScriptFactory s_Instance = new ScriptFactory();

        /// <summary>The item id of a project's root.</summary>
        private const uint c_Root = 0xFFFFFFFE;

        private ScriptFactory()
        {
        }

        public static ScriptFactory Instance
        {
            get { return s_Instance; }
        }

        /// <summary>
        /// Opens a new query window holding the template's text, named through the project after the script
        /// name, connected with the connection given (none when null); editor is its view. The fourth and sixth
        /// arguments are not read by the stand-in.
        /// </summary>
        public void CreateNewQueryFromTemplate(string templatePath, IVsProject project, UIConnectionInfo connection,
            object hierarchy, string scriptName, object documentContext, out object editor)
        {
            string name;
            Check(project.GenerateUniqueItemName(c_Root, ".sql", string.IsNullOrEmpty(scriptName) ? "SQLQuery" : scriptName, out name));
            VSADDRESULT[] result = new VSADDRESULT[1];
            Check(project.AddItem(c_Root, VSADDITEMOPERATION.VSADDITEMOP_CLONEFILE, name, 1, new[] { templatePath }, IntPtr.Zero, result));
            QueryEditor opened = Ssms.Current.Shell.ActiveEditor();
            opened.Connect(connection);
            editor = opened;
        }

        private static void Check(int hresult)
        {
            if (hresult < 0)
            {
                System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(hresult);
            }
        }
    }
}
