/*
 * Opens output files for writing, as text or binary, under an optional folder, and keeps the names
 * of the files it managed to create. When the target already exists it first raises
 * BeforeOverwrite, whose handler may cancel the creation or substitute another path. A failure to
 * open is logged, shown in a message box and returned as a null writer, so callers must test the
 * writer before using it.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;

using SWDC;

namespace Formats
{
    public class FileHelper
    {
        #region Private membres
        /// <summary>
        /// Empty means the file name passed to the Create methods is used unchanged as the path.
        /// </summary>
        private string _Folder = string.Empty;
        /// <summary>
        /// Holds the bare file names, without folder, of each file opened successfully, in creation
        /// order.
        /// </summary>
        private List<string> _Files = new List<string>();
        #endregion

        /// <summary>
        /// Raised only for paths that already exist. A handler sets Cancel to skip the file, or
        /// changes Data to write elsewhere.
        /// </summary>
        public event EventHandler<CancelEventArgs<string>> BeforeOverwrite;

        public string Folder
        {
            get { return _Folder; }
            set { _Folder = value; }
        }

        public ReadOnlyCollection<string> FilesCreated
        {
            // The wrapper is built over the live list, so it also shows files created after it was
            // taken.
            get { return new ReadOnlyCollection<string>(_Files); }
        }

        public StreamWriter CreateText(string fileName)
        {
            StreamWriter writer = null;
            string exceptionMessage = string.Empty;
            string path = string.IsNullOrEmpty(_Folder) ? fileName : Path.Combine(_Folder, fileName);
            // Only an existing file consults the handler, and a redirected path is not checked
            // again. A cancel returns null without touching the disk.
            if (File.Exists(path) && OnBeforeOverwrite(ref path))
                return writer;
            try
            {
                writer = File.CreateText(path);
            }
            catch (UnauthorizedAccessException ex)
            {
                exceptionMessage = ex.Message;
            }
            catch (ArgumentException ex)
            {
                exceptionMessage = ex.Message;
            }
            catch (PathTooLongException ex)
            {
                exceptionMessage = ex.Message;
            }
            catch (DirectoryNotFoundException ex)
            {
                exceptionMessage = ex.Message;
            }
            catch (IOException ex)
            {
                exceptionMessage = ex.Message;
            }
            catch (NotSupportedException ex)
            {
                exceptionMessage = ex.Message;
            }
            // An empty message means the writer opened, so only then is the file recorded.
            if (string.IsNullOrEmpty(exceptionMessage))
                _Files.Add(Path.GetFileName(path));
            else
            {
                System.Diagnostics.Trace.TraceError(exceptionMessage);
                System.Windows.Forms.MessageBox.Show(exceptionMessage, string.Empty, System.Windows.Forms.MessageBoxButtons.OK, 
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
            return writer;
        }

        /// <summary>
        /// Follows the same steps as CreateText, but wraps a FileStream from File.Create, which
        /// truncates an existing file.
        /// </summary>
        public BinaryWriter CreateBinary(string fileName)
        {
            BinaryWriter writer = null;
            string exceptionMessage = string.Empty;
            string path = string.IsNullOrEmpty(_Folder) ? fileName : Path.Combine(_Folder, fileName);
            if (File.Exists(path) && OnBeforeOverwrite(ref path))
                return writer;
            try
            {
                FileStream stream = File.Create(path);
                writer = new BinaryWriter(stream);
            }
            catch (UnauthorizedAccessException ex)
            {
                exceptionMessage = ex.Message;
            }
            catch (ArgumentException ex)
            {
                exceptionMessage = ex.Message;
            }
            catch (PathTooLongException ex)
            {
                exceptionMessage = ex.Message;
            }
            catch (DirectoryNotFoundException ex)
            {
                exceptionMessage = ex.Message;
            }
            catch (IOException ex)
            {
                exceptionMessage = ex.Message;
            }
            catch (NotSupportedException ex)
            {
                exceptionMessage = ex.Message;
            }
            if (string.IsNullOrEmpty(exceptionMessage))
                _Files.Add(Path.GetFileName(path));
            else
            {
                System.Diagnostics.Trace.TraceError(exceptionMessage);
                System.Windows.Forms.MessageBox.Show(exceptionMessage, string.Empty, System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
            return writer;
        }

        /// <summary>
        /// Returns true when the creation must be skipped. With no subscribers nothing is cancelled
        /// and the existing file is overwritten.
        /// </summary>
        protected virtual bool OnBeforeOverwrite(ref string path)
        {
            if (BeforeOverwrite != null)
            {
                CancelEventArgs<string> args = new CancelEventArgs<string>(path);
                BeforeOverwrite(this, args);
                // The handler's Data replaces the path only when the handler did not cancel.
                if (!args.Cancel)
                    path = args.Data;
                return args.Cancel;
            }
            return false;
        }
    }
}
