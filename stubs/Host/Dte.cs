// Stand-in for the host's automation root and its small parts (EnvDTE DTE/_DTE, EnvDTE80 DTE2, AddIn,
// StatusBar, Properties, Property): each member hands the call to the Host that owns the state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EnvDTE;
using EnvDTE80;

namespace HostStandIn
{
    /// <summary>The DTE an add-in is connected to.</summary>
    internal sealed class DteObject : ComObject
    {
        private readonly Host host;

        internal DteObject(Host host)
            : base(typeof(DTE2), typeof(DTE), typeof(_DTE), typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider))
        {
            this.host = host;
        }

        public DteObject Application
        {
            get { return this; }
        }

        public DocumentObject ActiveDocument
        {
            get { return host.ActiveDocumentObject; }
        }

        public DocumentsObject Documents
        {
            get { return host.DocumentList; }
        }

        public WindowsObject Windows
        {
            get { return host.WindowList; }
        }

        public WindowObject MainWindow
        {
            get { return host.Main; }
        }

        public StatusBarObject StatusBar
        {
            get { return host.Status; }
        }

        public CommandsObject Commands
        {
            get { return host.CommandList; }
        }

        public CommandBarsObject CommandBars
        {
            get { return host.Bars; }
        }

        /// <summary>The OLE service provider's look-up: a service added with Host.AddService, by its type's GUID.</summary>
        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            object service = host.QueryService(guidService);
            ppvObject = service == null ? IntPtr.Zero : System.Runtime.InteropServices.Marshal.GetIUnknownForObject(service);
            return service == null ? unchecked((int)0x80004002) : 0;
        }

        /// <summary>Runs a command by name: the host's own, or an add-in's through its Exec.</summary>
        public void ExecuteCommand(string commandName, string commandArgs)
        {
            host.Route(commandName, commandArgs);
        }

        /// <summary>The window of the document with that file name, opening the file if it is not open.</summary>
        public WindowObject OpenFile(string viewKind, string fileName)
        {
            return host.OpenDocument(fileName, null).Window;
        }

        /// <summary>An options page; the host holds the pages set with Host.SetProperty.</summary>
        public PropertiesObject get_Properties(string category, string page)
        {
            PropertiesObject properties;
            if (!host.PropertyPages.TryGetValue(category + "\\" + page, out properties))
            {
                throw new ArgumentException(string.Format("There is no options page {0}\\{1}.", category, page));
            }
            return properties;
        }
    }

    /// <summary>A connected add-in: its ProgID and its object.</summary>
    internal sealed class AddInObject : ComObject
    {
        internal AddInObject(DteObject dte, string progId, object addIn)
            : base(typeof(AddIn))
        {
            DTE = dte;
            ProgID = progId;
            Object = addIn;
        }

        public DteObject DTE { get; private set; }

        public string ProgID { get; private set; }

        public object Object { get; set; }
    }

    /// <summary>The status bar: a text and a progress.</summary>
    internal sealed class StatusBarObject : ComObject
    {
        private readonly Host host;
        private string text = string.Empty;

        internal StatusBarObject(Host host)
            : base(typeof(StatusBar))
        {
            this.host = host;
        }

        /// <summary>The progress shown: null when none, else (done, total).</summary>
        internal Tuple<int, int> Progressing { get; private set; }

        public string Text
        {
            get { return text; }
            set
            {
                text = value ?? string.Empty;
                host.StatusChanged();
            }
        }

        /// <summary>Shows the label and the amount done out of the total, or ends the progress.</summary>
        public void Progress(bool inProgress, string label, int amountCompleted, int total)
        {
            Progressing = inProgress ? Tuple.Create(amountCompleted, total) : null;
            Text = label;
        }
    }

    /// <summary>An options page.</summary>
    internal sealed class PropertiesObject : ComObject
    {
        internal readonly List<PropertyObject> List = new List<PropertyObject>();

        internal PropertiesObject()
            : base(typeof(Properties))
        {
        }

        public IEnumerator GetEnumerator()
        {
            return List.Select(p => p.Proxy).ToList().GetEnumerator();
        }
    }

    /// <summary>One option.</summary>
    internal sealed class PropertyObject : ComObject
    {
        internal PropertyObject(string name, object value)
            : base(typeof(Property))
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; set; }
    }
}
