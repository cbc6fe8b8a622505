/*
 * Hosts the add-in inside SSMS through a shared add-in framework. OnLoad creates the WindowManager
 * that does the actual work, then registers the same three command names as global commands, main
 * menu entries, toolbar items and an Object Explorer submenu. Every entry point (EcoCommand,
 * SharedCommand and Menu) calls back into RunCommand with its command name, and RunCommand
 * forwards that name to WindowManager.DoWork. The framework reports Object Explorer selection
 * changes through OnNodeChanged, and DTEHelper reads the stored node to find the active
 * connection. OnLoad must run before RunCommand or Version, since both use windowManager.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

using EnvDTE;
using EnvDTE80;

using ZalriLio.SIPFrameworkShared;
using Microsoft.SqlServer.Management.UI.VSIntegration;


namespace SqlCodeGuard.Ecosystem
{
    /// <summary>
    /// Toolbar form of a command. Its captions match SharedCommand, but it builds a new icon on
    /// each read and offers no key bindings.
    /// </summary>
    public class EcoCommand : ISharedCommand
    {
        private readonly Extension ext;
        private readonly string _commandname;
        public EcoCommand(Extension extension, string commandname)
        {
            ext = extension;
            _commandname = commandname;
        }

        public string Name
        {
            get { return _commandname; }
        }

        public void Execute()
        {
            ext.RunCommand(_commandname);
        }

        public string Caption
        {
            get
            {
                // An unknown command name gets an empty caption rather than an exception.
                switch (_commandname)
                {
                    case Constants.Tabscript: return "Analyze And Format Query";

                    case Constants.Checkcurrent: return "Analyze Query";

                    case Constants.Addinonoff: return "Switch Analyze On/Off";

                    default: return string.Empty;
                }
            }
        }

        public string Tooltip
        {
            get { return string.Empty; }
        }

        public ICommandImage Icon
        {
            get
            {
                switch (_commandname)
                {
                    case Constants.Tabscript: return new CommandImageBitmap(Resources2.KeyCheck);
                    case Constants.Checkcurrent: return new CommandImageBitmap(Resources2.KeyFix);
                    case Constants.Addinonoff: return new CommandImageBitmap(Resources2.Disabled);
                    // An unknown name gets an explicit no-image object rather than null, unlike
                    // SharedCommand.
                    default: return new CommandImageNone();
                }
            }
        }

        public string[] DefaultBindings
        {
            get { return new string[] { }; }
        }
        public bool Visible
        {
            get
            {
                return true;
            }
        }

        public bool Enabled
        {
            get
            {
                return true;
            }
        }
    }

    public class Extension : ISsmsAddin
    {
        private ISsmsFunctionalityProvider4 _provider;
        private object _dte;
        internal SqlCodeGuard.Addin.WindowManager windowManager;
        /// <summary>
        /// Static, so code without a reference to this instance can reach the helper; each call to
        /// OnLoad replaces it.
        /// </summary>
        public static SqlCodeGuard.Addin.IDTEHelper dtehelper;
        protected SqlCodeGuard.Addin.SSMSversionEnum SSMSVersion;
        /// <summary>
        /// The node last reported by OnNodeChanged; it stays null until the first selection.
        /// </summary>
        internal ObjectExplorerNodeDescriptorBase selectedNode;

        public void OnLoad(ISsmsExtendedFunctionalityProvider provider)
        {
            _provider = (ISsmsFunctionalityProvider4)provider;
            _dte = _provider.SsmsDte2;
            dtehelper = new SqlCodeGuard.Addin2005.DTEHelper(this);

            // The casts require the provider's DTE and add-in objects to be DTE2 and AddIn;
            // otherwise an InvalidCastException ends OnLoad here.
            windowManager = new SqlCodeGuard.Addin.WindowManager((DTE2)_dte, (AddIn)_provider.SsmsAddinInstance);
            windowManager.dtehelper = dtehelper;
            windowManager.ssmsVersion = SSMSVersion;

            if (_provider == null)
                throw new ArgumentException();

            // The Object Explorer items are built here but are attached only at the end, wrapped
            // in SqlCodeGuardSubmenu.
            SimpleOeMenuItemBase[] menuItems = new SimpleOeMenuItemBase[]
            {
                new Menu("Analyze And Format Query", Constants.Tabscript, this),
                new Menu("Analyze Query", Constants.Checkcurrent, this),
                new Menu("Switch Analyze On/Off", Constants.Addinonoff, this)
            };

            // The menu bar below refers to these commands only by name through AddCommand, so the
            // names used in both places must match.
            _provider.AddGlobalCommand(new SharedCommand(this, Constants.Tabscript));
            _provider.AddGlobalCommand(new SharedCommand(this, Constants.Checkcurrent));
            _provider.AddGlobalCommand(new SharedCommand(this, Constants.Addinonoff));

            // The submenu title comes from the SubMenuName resource, the same text that
            // SqlCodeGuardSubmenu shows.
            _provider.MenuBar.MainMenu
                .BeginSubmenu(ResHelper.GetString("SubMenuName"), "SqlCodeGuardMenu")
                .AddCommand(Constants.Tabscript)
                .AddCommand(Constants.Checkcurrent)
                .AddCommand(Constants.Addinonoff)
                .EndSubmenu();

            _provider.AddToolbarItem(new EcoCommand(this, Constants.Tabscript));
            _provider.AddToolbarItem(new EcoCommand(this, Constants.Checkcurrent));
            _provider.AddToolbarItem(new EcoCommand(this, Constants.Addinonoff));

            _provider.AddTopLevelMenuItem(new SqlCodeGuardSubmenu(menuItems));
        }

        public void OnNodeChanged(ObjectExplorerNodeDescriptorBase node)
        {
            selectedNode = node;
        }

        public string Version
        {
            // Comes from the WindowManager, so reading it before OnLoad throws
            // NullReferenceException.
            get { return windowManager.AssemblyVersion; }
        }

        internal void RunCommand(string command)
        {
            // The single dispatch point for every command; the name alone decides what DoWork
            // does.
            windowManager.DoWork(command);
        }
    }
}
