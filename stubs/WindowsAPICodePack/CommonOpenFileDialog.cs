// Stand-in for the Windows API Code Pack dialogs (Microsoft.WindowsAPICodePack.Dialogs), with only
// the members myPlayer calls: it shows WPF's own open-file or open-folder dialog.
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult { None, Ok, Cancel }

    public class CommonOpenFileDialog : IDisposable
    {
        public bool Multiselect { get; set; }

        public bool IsFolderPicker { get; set; }

        public string FileName { get; private set; }

        public IEnumerable<string> FileNames { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                OpenFolderDialog folder = new OpenFolderDialog();
                folder.Multiselect = Multiselect;
                if (folder.ShowDialog() != true)
                    return CommonFileDialogResult.Cancel;
                FileName = folder.FolderName;
                FileNames = folder.FolderNames;
            }
            else
            {
                OpenFileDialog file = new OpenFileDialog();
                file.Multiselect = Multiselect;
                if (file.ShowDialog() != true)
                    return CommonFileDialogResult.Cancel;
                FileName = file.FileName;
                FileNames = file.FileNames;
            }
            return CommonFileDialogResult.Ok;
        }

        /// <summary>
        /// Releases nothing in this stub, unlike the Code Pack's dialog, which frees its native
        /// dialog object.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
