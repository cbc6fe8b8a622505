/*
 * The global command that Extension.OnLoad registers for each of the three command names. The name
 * selects the caption, icon and default key binding. Both Execute overloads pass that name to
 * Extension.RunCommand. Unlike EcoCommand, the icons are created once per instance, and an unknown
 * name gets a null icon.
 */
namespace SqlCodeGuard.Ecosystem
{
    ///<summary>
    ///</summary>
    public class SharedCommand : ZalriLio.SIPFrameworkShared.ISharedCommandWithExecuteParameter
    {
        private readonly Extension ext;
        private readonly string _commandname;
        /// <summary>
        /// All three bitmaps are loaded for every instance, although Icon returns only the one that
        /// matches the command name.
        /// </summary>
        private readonly ZalriLio.SIPFrameworkShared.ICommandImage imagehot = new ZalriLio.SIPFrameworkShared.CommandImageBitmap(Resources2.KeyCheck);
        private readonly ZalriLio.SIPFrameworkShared.ICommandImage imagecold = new ZalriLio.SIPFrameworkShared.CommandImageBitmap(Resources2.KeyFix);
        private readonly ZalriLio.SIPFrameworkShared.ICommandImage imagedisabled = new ZalriLio.SIPFrameworkShared.CommandImageBitmap(Resources2.Disabled);

        public SharedCommand(Extension extension, string commandname)
        {
            ext = extension;
            _commandname = commandname;
        }

        public string Name
        {
            get { return _commandname; }
        }

        /// <summary>
        /// The parameter is ignored, so this behaves the same as Execute().
        /// </summary>
        public void Execute(object parameter)
        {
            ext.RunCommand(_commandname);
        }

        public string Caption
        {
            get
            {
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

        public ZalriLio.SIPFrameworkShared.ICommandImage Icon
        {
            get
            {
                switch (_commandname)
                {
                    case Constants.Tabscript: return imagehot;
                    case Constants.Checkcurrent: return imagecold;
                    case Constants.Addinonoff: return imagedisabled;
                    default: return null;
                }
            }
        }

        public string[] DefaultBindings
        {
            get
            {
                switch (_commandname)
                {
                    // Both analyze commands ask for the same Ctrl+9 binding.
                    case Constants.Tabscript: return new[] { @"Ctrl+9" };
                    case Constants.Checkcurrent: return new[] { @"Ctrl+9" };
                    // Here a one-element array holding an empty string means no binding, where
                    // EcoCommand uses an empty array.
                    case Constants.Addinonoff: return new[] { string.Empty };
                    default: return new[] { string.Empty };
                }
            }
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
        public void Execute()
        {
            ext.RunCommand(_commandname);
        }
    }
}
