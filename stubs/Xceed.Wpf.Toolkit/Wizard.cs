// Stand-in for the Extended WPF Toolkit's Wizard: shows its current page with Help, Back, Next,
// Finish and Cancel buttons. Next goes to the page's NextPage, else the next item; Back to its
// PreviousPage, else the previous item.
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.Core;

namespace Xceed.Wpf.Toolkit
{
    [TemplatePart(Name = "PART_BackButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_NextButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_FinishButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_CancelButton", Type = typeof(Button))]
    public class Wizard : ItemsControl
    {
        public static readonly DependencyProperty CurrentPageProperty =
            DependencyProperty.Register(nameof(CurrentPage), typeof(WizardPage), typeof(Wizard), new PropertyMetadata(null, OnCurrentPageChanged));

        public static readonly DependencyProperty HelpButtonVisibilityProperty =
            DependencyProperty.Register(nameof(HelpButtonVisibility), typeof(Visibility), typeof(Wizard), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty CancelButtonContentProperty =
            DependencyProperty.Register(nameof(CancelButtonContent), typeof(object), typeof(Wizard), new PropertyMetadata("Cancel"));

        public static readonly RoutedEvent FinishEvent =
            EventManager.RegisterRoutedEvent(nameof(Finish), RoutingStrategy.Bubble, typeof(CancelRoutedEventHandler), typeof(Wizard));

        public static readonly RoutedEvent CancelEvent =
            EventManager.RegisterRoutedEvent(nameof(Cancel), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Wizard));

        private Button _backButton;
        private Button _nextButton;
        private Button _finishButton;
        private Button _cancelButton;

        static Wizard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Wizard), new FrameworkPropertyMetadata(typeof(Wizard)));
        }

        public event CancelRoutedEventHandler Finish
        {
            add { AddHandler(FinishEvent, value); }
            remove { RemoveHandler(FinishEvent, value); }
        }

        public event RoutedEventHandler Cancel
        {
            add { AddHandler(CancelEvent, value); }
            remove { RemoveHandler(CancelEvent, value); }
        }

        public WizardPage CurrentPage
        {
            get { return (WizardPage)GetValue(CurrentPageProperty); }
            set { SetValue(CurrentPageProperty, value); }
        }

        public Visibility HelpButtonVisibility
        {
            get { return (Visibility)GetValue(HelpButtonVisibilityProperty); }
            set { SetValue(HelpButtonVisibilityProperty, value); }
        }

        public object CancelButtonContent
        {
            get { return GetValue(CancelButtonContentProperty); }
            set { SetValue(CancelButtonContentProperty, value); }
        }

        /// <summary>
        /// After Finish, unless a handler cancelled it, the window closes.
        /// </summary>
        public bool FinishButtonClosesWindow { get; set; }

        private static void OnCurrentPageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var wizard = (Wizard)d;
            wizard.UpdateButtons();
            (e.NewValue as WizardPage)?.RaiseEvent(new RoutedEventArgs(WizardPage.EnterEvent));
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (CurrentPage == null && Items.Count > 0)
            {
                CurrentPage = Items[0] as WizardPage;
            }

            UpdateButtons();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _backButton = GetTemplateChild("PART_BackButton") as Button;
            _nextButton = GetTemplateChild("PART_NextButton") as Button;
            _finishButton = GetTemplateChild("PART_FinishButton") as Button;
            _cancelButton = GetTemplateChild("PART_CancelButton") as Button;
            // Moves straight to the page, without the cancelable Next and Previous events that the
            // toolkit's wizard raises first.
            _backButton.Click += (sender, e) => { CurrentPage = GetPreviousPage(); };
            _nextButton.Click += (sender, e) => { CurrentPage = GetNextPage(); };
            _finishButton.Click += FinishButton_Click;
            _cancelButton.Click += CancelButton_Click;
            UpdateButtons();
        }

        private WizardPage GetNextPage()
        {
            int index = Items.IndexOf(CurrentPage);
            return CurrentPage?.NextPage ?? (index != -1 && index + 1 < Items.Count ? Items[index + 1] as WizardPage : null);
        }

        private WizardPage GetPreviousPage()
        {
            int index = Items.IndexOf(CurrentPage);
            return CurrentPage?.PreviousPage ?? (index > 0 ? Items[index - 1] as WizardPage : null);
        }

        private static Visibility GetVisibility(WizardPageButtonVisibility visibility)
        {
            switch (visibility)
            {
                case WizardPageButtonVisibility.Collapsed:
                    return Visibility.Collapsed;
                case WizardPageButtonVisibility.Hidden:
                    return Visibility.Hidden;
                // Inherit always gives Visible here, since this stub has no wizard-wide Back or
                // Cancel visibility to fall back on, unlike the toolkit's.
                default:
                    return Visibility.Visible;
            }
        }

        internal void UpdateButtons()
        {
            if (_backButton == null)
            {
                return;
            }

            var page = CurrentPage;
            _backButton.IsEnabled = page != null && page.CanSelectPreviousPage && GetPreviousPage() != null;
            _backButton.Visibility = GetVisibility(page?.BackButtonVisibility ?? WizardPageButtonVisibility.Inherit);
            _nextButton.IsEnabled = page != null && page.CanSelectNextPage && GetNextPage() != null;
            _finishButton.IsEnabled = page != null && page.CanFinish;
            _cancelButton.Visibility = GetVisibility(page?.CancelButtonVisibility ?? WizardPageButtonVisibility.Inherit);
        }

        private void FinishButton_Click(object sender, RoutedEventArgs e)
        {
            var args = new CancelRoutedEventArgs(FinishEvent);
            RaiseEvent(args);
            // FinishButtonClosesWindow is a plain property that starts false in this stub, while
            // the toolkit's starts true.
            if (!args.Cancel && FinishButtonClosesWindow)
            {
                Window.GetWindow(this)?.Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(CancelEvent));
            // Cancel always closes the window here; the toolkit lets CancelButtonClosesWindow turn
            // that off.
            Window.GetWindow(this)?.Close();
        }
    }
}
