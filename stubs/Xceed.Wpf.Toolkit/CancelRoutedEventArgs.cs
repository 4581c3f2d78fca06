// Stand-in for the Extended WPF Toolkit's CancelRoutedEventArgs, raised by Wizard's Finish.
using System.Windows;

namespace Xceed.Wpf.Toolkit.Core
{
    public delegate void CancelRoutedEventHandler(object sender, CancelRoutedEventArgs e);

    public class CancelRoutedEventArgs : RoutedEventArgs
    {
        public CancelRoutedEventArgs(RoutedEvent routedEvent)
            : base(routedEvent)
        {
        }

        public bool Cancel { get; set; }
    }
}
