using System.Linq;
using Xceed.Wpf.Toolkit;

namespace XwaInstallerLibCore
{
    static class WizardHelpers
    {
        /// <summary>
        /// Takes a page out of the wizard. Pages linked to it are linked past it, to the pages it
        /// leads to (its NextPage and PreviousPage, else its neighbouring items), and a current
        /// page moves on to its next page.
        /// </summary>
        public static void RemovePage(Wizard wizard, WizardPage page)
        {
            int index = wizard.Items.IndexOf(page);
            var nextPage = page.NextPage ?? (index + 1 < wizard.Items.Count ? wizard.Items[index + 1] as WizardPage : null);
            var previousPage = page.PreviousPage ?? (index > 0 ? wizard.Items[index - 1] as WizardPage : null);

            foreach (var item in wizard.Items.OfType<WizardPage>())
            {
                if (item.NextPage == page)
                {
                    item.NextPage = nextPage;
                }

                if (item.PreviousPage == page)
                {
                    item.PreviousPage = previousPage;
                }
            }

            if (wizard.CurrentPage == page)
            {
                wizard.CurrentPage = nextPage;
            }

            wizard.Items.Remove(page);
        }
    }
}
