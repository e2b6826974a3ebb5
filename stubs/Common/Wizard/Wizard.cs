// Stand-in for the vendor's Common library: the wizard that shows one page at a time.
using System.Windows.Controls;

namespace Common
{
    public interface IWizardPage
    {
        IWizardPage Next { get; set; }

        IWizardPage Prev { get; set; }

        string HelpTopic { get; }

        bool CanLeavePage(bool nextPage);

        void OnEnter(bool nextPage);

        void OnEntered(bool nextPage);

        void OnLeave(bool nextPage);
    }
}

namespace Common.Wizard.Interfaces
{
    public interface IWizard
    {
        Common.IWizardPage CurrentPage { get; set; }

        void NextPage();

        void PreviousPage();

        void HideNavigationControl(bool hide);

        void HideTitle(bool hide);

        void ShowNavigationControl(bool show);
    }
}

namespace Common.Wizard
{
    /// <summary>Shows CurrentPage; the program draws its own navigation and title.</summary>
    public class DefaultWizard : ContentControl, Interfaces.IWizard
    {
        private IWizardPage currentPage;

        public IWizardPage CurrentPage
        {
            get { return currentPage; }
            set { Enter(value, true); }
        }

        public void NextPage()
        {
            Go(true);
        }

        public void PreviousPage()
        {
            Go(false);
        }

        /// <summary>The page is left first, and only then asked for its neighbour: OnLeave may change it.</summary>
        private void Go(bool next)
        {
            IWizardPage page = CurrentPage;
            if (page == null || !page.CanLeavePage(next))
                return;
            page.OnLeave(next);
            IWizardPage target = next ? page.Next : page.Prev;
            if (target != null)
                Enter(target, next);
        }

        /// <summary>Shows the page, then enters it: a page set directly is entered as if reached by Next.</summary>
        private void Enter(IWizardPage page, bool next)
        {
            currentPage = page;
            Content = page;
            page.OnEnter(next);
            page.OnEntered(next);
        }

        public void HideNavigationControl(bool hide)
        {
        }

        public void HideTitle(bool hide)
        {
        }

        public void ShowNavigationControl(bool show)
        {
        }
    }
}
