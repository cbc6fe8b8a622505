/*
 * Wraps an SSMS IVsProject so that new query items can be named according to a
 * NameGenerationStrategy. GenerateUniqueItemName either forwards to the wrapped project or builds
 * the name from the suggested root itself. AddItem always forwards, and the remaining four
 * IVsProject members throw because they are not expected to be called. Disposing releases the
 * wrapped object when it is a COM object.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using ZalriLio.Shared.Utils;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using IServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace ZalriLio.SharedSSMS.VersionSpecific
{
    internal class ProjectWithZalriLioNameGenerator : DisposableBase, IVsProject
    {
        /// <summary>
        /// Owned by this wrapper: Dispose releases it when it is a COM object, so it must not be
        /// used elsewhere afterwards.
        /// </summary>
        readonly IVsProject m_Wrapped;
        readonly NameGenerationStrategy m_NameGenerationStrategy;
        
        internal ProjectWithZalriLioNameGenerator(IVsProject wrapped, NameGenerationStrategy nameGenerationStrategy)
        {
            Aver.ArgumentNotNull(wrapped, "wrapped");

            m_Wrapped = wrapped;
            m_NameGenerationStrategy = nameGenerationStrategy;
        }

        /// <summary>
        /// Each unsupported member still calls CheckDisposed before throwing InvalidStateException.
        /// </summary>
        public int IsDocumentInProject(string pszMkDocument, out int pfFound, VSDOCUMENTPRIORITY[] pdwPriority,
                                       out uint pitemid)
        {
            CheckDisposed();
            throw new InvalidStateException("SSMS API has changed. Didn't expect this to be called");
        }

        public int GetMkDocument(uint itemid, out string pbstrMkDocument)
        {
            CheckDisposed();
            throw new InvalidStateException("SSMS API has changed. Didn't expect this to be called");
        }

        public int OpenItem(uint itemid, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out IVsWindowFrame ppWindowFrame)
        {
            CheckDisposed();
            throw new InvalidStateException("SSMS API has changed. Didn't expect this to be called");
        }

        public int GetItemContext(uint itemid, out IServiceProvider ppSP)
        {
            CheckDisposed();
            throw new InvalidStateException("SSMS API has changed. Didn't expect this to be called");
        }

        /// <summary>
        /// Returns 0 (S_OK) for the two strategies handled locally. With root "Query1" and
        /// extension ".sql", Provided yields "Query1.sql" and SuppressSsms yields "Query1".
        /// DeferToSsms returns whatever the wrapped project produces, and any other enum value
        /// throws InvalidEnumArgumentException.
        /// </summary>
        public int GenerateUniqueItemName(uint itemidLoc, string pszExt, string pszSuggestedRoot, out string pbstrItemName)
        {
            CheckDisposed();

            switch (m_NameGenerationStrategy)
            {
                case NameGenerationStrategy.DeferToSsms:
                    return m_Wrapped.GenerateUniqueItemName(itemidLoc, pszExt, pszSuggestedRoot, out pbstrItemName);

                case NameGenerationStrategy.Provided:
                    pbstrItemName = pszSuggestedRoot + pszExt;
                    return 0;

                case NameGenerationStrategy.SuppressSsms:
                    pbstrItemName = pszSuggestedRoot;
                    return 0;

                default:
                    throw new InvalidEnumArgumentException("m_NameGenerationStrategy", (int)m_NameGenerationStrategy, typeof(NameGenerationStrategy));
            }
        }

        public int AddItem(uint itemidLoc, VSADDITEMOPERATION dwAddItemOperation, string pszItemName, uint cFilesToOpen, string[] rgpszFilesToOpen, IntPtr hwndDlgOwner, VSADDRESULT[] pResult)
        {
            CheckDisposed();

            return m_Wrapped.AddItem(itemidLoc, dwAddItemOperation, pszItemName, cFilesToOpen, rgpszFilesToOpen,
                                     hwndDlgOwner, pResult);
        }

        /// <summary>
        /// The COM release happens only on explicit disposal, not from a finalizer path, and it
        /// runs after CheckDisposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CheckDisposed();
                if (Marshal.IsComObject(m_Wrapped)) Marshal.ReleaseComObject(m_Wrapped);
            }
            base.Dispose(disposing);
        }
    }
}
