// Stand-in for the Windows API Code Pack's folder picker (Microsoft.WindowsAPICodePack.Dialogs),
// which no package registry here serves. It holds only the members the launcher calls and hands
// on to WPF's own OpenFolderDialog, so the user still picks a real folder.
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog
    {
        /// <summary>Only folder picking is stood in for; the launcher always sets it.</summary>
        public bool IsFolderPicker { get; set; }

        public string FileName { get; private set; } = "";

        public CommonFileDialogResult ShowDialog()
        {
            var dialog = new OpenFolderDialog();
            if (dialog.ShowDialog() != true)
                return CommonFileDialogResult.Cancel;
            FileName = dialog.FolderName;
            return CommonFileDialogResult.Ok;
        }
    }
}
