/*
 * Lets the user pick a parent folder, then copies a whole folder tree into a same-named subfolder
 * there, refusing if that subfolder exists. The copy runs inside BusyAction.Run: all directories
 * are made first, then files are copied one by one, with progress text and the final setFolder
 * call sent through the dispatcher callback.
 */
using System;
using System.IO;
using Xceed.Wpf.Toolkit;

namespace XwaInstallerLibCore
{
    static class FolderHelpers
    {
        /// <summary>
        /// Asks for a folder and copies sourceFolder into a new folder of the same name inside it,
        /// showing progress in the busy indicator. An existing target is refused. setFolder then
        /// gets the copy on the UI thread.
        /// </summary>
        public static void CopyFolderDialog(string sourceFolder, BusyIndicator busyIndicator, Action<string> setFolder)
        {
            // Trimming keeps Path.GetFileName from returning an empty name for "C:\XWA\" and makes
            // each Substring below start at a separator.
            sourceFolder = sourceFolder.TrimEnd('\\', '/');

            var dialog = new FolderBrowserForWPF.Dialog
            {
                Title = "Select the folder to copy " + sourceFolder + " to:"
            };
            if (!(dialog.ShowDialog() ?? false))
            {
                return;
            }

            string destinationFolder = Path.Combine(dialog.FileName, Path.GetFileName(sourceFolder));
            if (Directory.Exists(destinationFolder))
            {
                _ = MessageBox.Show("The folder " + destinationFolder + " already exists.", "Copy");
                return;
            }

            BusyAction.Run(busyIndicator, dispatcher =>
            {
                Directory.CreateDirectory(destinationFolder);
                foreach (string directory in Directory.GetDirectories(sourceFolder, "*", SearchOption.AllDirectories))
                {
                    // For "C:\XWA\Flight", Substring leaves "\Flight", appended to the destination
                    // folder.
                    Directory.CreateDirectory(destinationFolder + directory.Substring(sourceFolder.Length));
                }

                string[] files = Directory.GetFiles(sourceFolder, "*", SearchOption.AllDirectories);
                for (int index = 0; index < files.Length; index++)
                {
                    string progress = "Copying " + destinationFolder + "\n" + Helpers.CreatePercentString(index + 1, files.Length, 20);
                    dispatcher(() => { busyIndicator.BusyContent = progress; });
                    File.Copy(files[index], destinationFolder + files[index].Substring(sourceFolder.Length));
                }

                // Runs only after every file has been copied.
                dispatcher(() => { setFolder(destinationFolder); });
            });
        }
    }
}
