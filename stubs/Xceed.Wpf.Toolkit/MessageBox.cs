// Stand-in for the Extended WPF Toolkit's MessageBox: hands on to System.Windows.MessageBox.
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Gives the native system dialog, not the styled WPF window that the toolkit's MessageBox
    /// draws.
    /// </summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText, string caption)
        {
            return System.Windows.MessageBox.Show(messageText, caption);
        }

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button)
        {
            return System.Windows.MessageBox.Show(messageText, caption, button);
        }

        public static MessageBoxResult Show(Window owner, string messageText, string caption)
        {
            return System.Windows.MessageBox.Show(owner, messageText, caption);
        }

        public static MessageBoxResult Show(Window owner, string messageText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return System.Windows.MessageBox.Show(owner, messageText, caption, button, icon);
        }
    }
}
