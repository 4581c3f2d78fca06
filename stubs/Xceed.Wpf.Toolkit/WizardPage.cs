// Stand-in for the Extended WPF Toolkit's WizardPage: a page of a Wizard, with the properties that
// the Wizard's buttons follow and an Enter event raised when it becomes the current page.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public enum WizardPageType
    {
        Exterior,
        Interior
    }

    public enum WizardPageButtonVisibility
    {
        Inherit,
        Collapsed,
        Hidden,
        Visible
    }

    /// <summary>
    /// This stub has no CanCancel or CanHelp, so the Cancel button stays enabled on every page,
    /// unlike in the toolkit.
    /// </summary>
    public class WizardPage : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = Register(nameof(Title), typeof(string), null);
        public static readonly DependencyProperty DescriptionProperty = Register(nameof(Description), typeof(string), null);
        public static readonly DependencyProperty PageTypeProperty = Register(nameof(PageType), typeof(WizardPageType), WizardPageType.Exterior);
        public static readonly DependencyProperty CanSelectNextPageProperty = Register(nameof(CanSelectNextPage), typeof(bool), true);
        public static readonly DependencyProperty CanSelectPreviousPageProperty = Register(nameof(CanSelectPreviousPage), typeof(bool), true);
        public static readonly DependencyProperty CanFinishProperty = Register(nameof(CanFinish), typeof(bool), false);
        /// <summary>
        /// Only Back and Cancel visibility exist here; the toolkit's page also sets Next, Finish
        /// and Help visibility.
        /// </summary>
        public static readonly DependencyProperty BackButtonVisibilityProperty = Register(nameof(BackButtonVisibility), typeof(WizardPageButtonVisibility), WizardPageButtonVisibility.Inherit);
        public static readonly DependencyProperty CancelButtonVisibilityProperty = Register(nameof(CancelButtonVisibility), typeof(WizardPageButtonVisibility), WizardPageButtonVisibility.Inherit);
        public static readonly DependencyProperty HeaderBackgroundProperty = Register(nameof(HeaderBackground), typeof(Brush), null);
        public static readonly DependencyProperty ExteriorPanelBackgroundProperty = Register(nameof(ExteriorPanelBackground), typeof(Brush), null);
        public static readonly DependencyProperty NextPageProperty = Register(nameof(NextPage), typeof(WizardPage), null);
        public static readonly DependencyProperty PreviousPageProperty = Register(nameof(PreviousPage), typeof(WizardPage), null);

        /// <summary>
        /// Only Enter is declared; the toolkit's page also has a Leave event for when another page
        /// becomes current.
        /// </summary>
        public static readonly RoutedEvent EnterEvent =
            EventManager.RegisterRoutedEvent(nameof(Enter), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WizardPage));

        static WizardPage()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WizardPage), new FrameworkPropertyMetadata(typeof(WizardPage)));
        }

        /// <summary>
        /// A change tells the wizard holding the page to update its buttons.
        /// </summary>
        private static DependencyProperty Register(string name, System.Type type, object defaultValue)
        {
            return DependencyProperty.Register(name, type, typeof(WizardPage), new PropertyMetadata(defaultValue,
                (d, e) => { ((d as WizardPage)?.Parent as Wizard)?.UpdateButtons(); }));
        }

        public event RoutedEventHandler Enter
        {
            add { AddHandler(EnterEvent, value); }
            remove { RemoveHandler(EnterEvent, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public WizardPageType PageType
        {
            get { return (WizardPageType)GetValue(PageTypeProperty); }
            set { SetValue(PageTypeProperty, value); }
        }

        public bool CanSelectNextPage
        {
            get { return (bool)GetValue(CanSelectNextPageProperty); }
            set { SetValue(CanSelectNextPageProperty, value); }
        }

        public bool CanSelectPreviousPage
        {
            get { return (bool)GetValue(CanSelectPreviousPageProperty); }
            set { SetValue(CanSelectPreviousPageProperty, value); }
        }

        public bool CanFinish
        {
            get { return (bool)GetValue(CanFinishProperty); }
            set { SetValue(CanFinishProperty, value); }
        }

        public WizardPageButtonVisibility BackButtonVisibility
        {
            get { return (WizardPageButtonVisibility)GetValue(BackButtonVisibilityProperty); }
            set { SetValue(BackButtonVisibilityProperty, value); }
        }

        public WizardPageButtonVisibility CancelButtonVisibility
        {
            get { return (WizardPageButtonVisibility)GetValue(CancelButtonVisibilityProperty); }
            set { SetValue(CancelButtonVisibilityProperty, value); }
        }

        public Brush HeaderBackground
        {
            get { return (Brush)GetValue(HeaderBackgroundProperty); }
            set { SetValue(HeaderBackgroundProperty, value); }
        }

        public Brush ExteriorPanelBackground
        {
            get { return (Brush)GetValue(ExteriorPanelBackgroundProperty); }
            set { SetValue(ExteriorPanelBackgroundProperty, value); }
        }

        public WizardPage NextPage
        {
            get { return (WizardPage)GetValue(NextPageProperty); }
            set { SetValue(NextPageProperty, value); }
        }

        public WizardPage PreviousPage
        {
            get { return (WizardPage)GetValue(PreviousPageProperty); }
            set { SetValue(PreviousPageProperty, value); }
        }
    }
}
