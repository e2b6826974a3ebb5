/*
 * Shows AppInfo.Mail.Recipients in a list box and adds a blank RecipientControl when the user
 * clicks empty space in the list, unless some recipient is still being edited. Two template parts
 * are hooked: the items presenter marks a release as an item click, and the scroll viewer then
 * decides whether to add.
 */
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace MailSender
{
    /// <summary>
    /// Interaktionslogik für AddressList.xaml
    /// </summary>
    public partial class AddressList: UserControl
    {
        private bool isFirstLoad = true;
        private bool isItemClick;

        public AddressList()
        {
            InitializeComponent();

            addressListBox.ItemsSource = AppInfo.Mail.Recipients;
            this.Loaded += AddressList_Loaded;
        }

        /// <summary>
        /// Loaded can fire again when the control is re-added to the visual tree, and isFirstLoad
        /// keeps the MouseUp handlers from being attached twice.
        /// </summary>
        void AddressList_Loaded(object sender, RoutedEventArgs e)
        {
            var scrollViewer = addressListBox.Template.FindName("viewer", addressListBox) as ScrollViewer;
            var itemsPresenter = addressListBox.Template.FindName("presenter", addressListBox) as ItemsPresenter;

            if (this.isFirstLoad)
            {
                scrollViewer.MouseUp += viewer_MouseUp;
                itemsPresenter.MouseUp += presenter_MouseUp;

                this.isFirstLoad = false;
            }
        }

        void presenter_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.isItemClick = true;
        }

        /// <summary>
        /// The flag is cleared after every viewer release, so a mark set by the presenter only
        /// carries over to the next viewer release.
        /// </summary>
        void viewer_MouseUp(object sender, MouseButtonEventArgs e)
        {

            if (this.addNewRecipientControl() && !this.isItemClick)
                AppInfo.Mail.Recipients.Add(new RecipientControl());

            this.isItemClick = false;
        }

        /// <summary>
        /// Returns false as soon as any recipient is in edit mode; an empty list returns true.
        /// </summary>
        private bool addNewRecipientControl()
        {
            foreach (RecipientControl rc in AppInfo.Mail.Recipients)
            {
                if (rc.IsEditMode == true)
                    return false;
            }

            return true;
        }
    }
}
