// Stand-in for the host's open documents (EnvDTE Documents, Document, ProjectItem, Project): each
// document keeps its text in memory; a document opened in a project knows its project file.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE;

namespace HostStandIn
{
    /// <summary>The documents open in the host (DTE.Documents).</summary>
    internal sealed class DocumentsObject : ComObject
    {
        internal readonly List<DocumentObject> Open = new List<DocumentObject>();

        internal DocumentsObject()
            : base(typeof(Documents))
        {
        }

        public int Count
        {
            get { return Open.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return Open.Select(d => d.Proxy).ToList().GetEnumerator();
        }
    }

    /// <summary>One open document.</summary>
    internal sealed class DocumentObject : ComObject
    {
        private readonly Host host;

        internal DocumentObject(Host host, string fullName, string text, ProjectObject project)
            : base(typeof(Document))
        {
            this.host = host;
            FullName = fullName;
            Buffer = new TextBuffer(text, host.TabSize);
            TextDocument = new TextDocumentObject(Buffer);
            Window = new WindowObject(host, Name, this);
            Saved = true;
            if (project != null)
            {
                ProjectItem = new ProjectItemObject(project);
            }
            Buffer.Changed += delegate { Saved = false; };
        }

        internal readonly TextBuffer Buffer;

        internal readonly TextDocumentObject TextDocument;

        internal readonly WindowObject Window;

        public string FullName { get; private set; }

        public string Name
        {
            get { return Path.GetFileName(FullName); }
        }

        public bool Saved { get; set; }

        public WindowObject ActiveWindow
        {
            get { return Window; }
        }

        public ProjectItemObject ProjectItem { get; private set; }

        /// <summary>The text view for "TextDocument" or the default (null or empty) kind.</summary>
        public object Object(string modelKind)
        {
            return string.IsNullOrEmpty(modelKind) || modelKind == "TextDocument" ? TextDocument : null;
        }

        public void Activate()
        {
            host.Activate(this);
        }

        public void Close(vsSaveChanges save)
        {
            host.Close(this);
        }
    }

    /// <summary>The project item of a document that belongs to a project.</summary>
    internal sealed class ProjectItemObject : ComObject
    {
        internal ProjectItemObject(ProjectObject project)
            : base(typeof(ProjectItem))
        {
            ContainingProject = project;
        }

        public ProjectObject ContainingProject { get; private set; }
    }

    /// <summary>A project, known by its project file.</summary>
    internal sealed class ProjectObject : ComObject
    {
        internal ProjectObject(string fullName)
            : base(typeof(Project))
        {
            FullName = fullName;
        }

        public string FullName { get; private set; }

        public string Name
        {
            get { return Path.GetFileNameWithoutExtension(FullName); }
        }
    }
}
