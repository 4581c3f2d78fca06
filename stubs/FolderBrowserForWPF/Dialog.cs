// Stand-in for the FolderBrowserForWPF library, which no registry here serves: hands on to the
// Windows Forms folder dialog. FileName is the folder shown first and, once chosen, the folder.
namespace FolderBrowserForWPF
{
    public class Dialog
    {
        public string Title { get; set; }

        public string FileName { get; set; }

        public bool? ShowDialog()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = Title;
                dialog.SelectedPath = FileName;
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return false;
                }

                FileName = dialog.SelectedPath;
                return true;
            }
        }
    }
}
