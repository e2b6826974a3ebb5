/*
 * Popup window that lists the address book's contacts just below a target element. It holds mouse
 * capture so that a click outside closes it, taking capture back whenever it is lost except while
 * the pointer is over the edit button. Clicking a contact adds it as a recipient. Execute wraps
 * the modal display, attaching the capture handlers before showing and detaching them afterwards.
 */
using MailSender.Classes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MailSender {
    /// <summary>
    /// Interaction logic for ViewAddressBook.xaml
    /// </summary>
    public partial class ViewAddressBook : Common.ChromelessWindow {
        private UIElement targetElement;
        private Point pointOfTarget;

        /// <summary>
        /// When false, lost capture is not taken back; it is cleared only while the pointer is over
        /// the edit button.
        /// </summary>
        private bool shouldCaptureMouse = false;

        public ViewAddressBook(UIElement target) {
            InitializeComponent();
            this.Init();

            Moveable = false;
            Resizable = false;

            shouldCaptureMouse = true;
            DontCaptureMouseEvents = true;

            targetElement = target;
            // Screen position of the target's top-left corner, read at construction and used on
            // Loaded for placement.
            pointOfTarget = target.PointToScreen(new Point(0, 0));

            viewAddressList.ItemsSource = AppInfo.Mail.Contacts;

            // The empty-list notice is decided only here, from the count at construction.
            if (AppInfo.Mail.Contacts.Count == 0) {
                emptyContact.Visibility = Visibility.Visible;
            }

            close.Click += new System.EventHandler(close_Click);
            editBook.Click += new RoutedEventHandler(editBook_Click);
            editBook.MouseEnter += new MouseEventHandler(editBook_MouseEnter);
            editBook.MouseLeave += new MouseEventHandler(editBook_MouseLeave);

            Loaded += new RoutedEventHandler(ViewAddressBook_Loaded);
            ContentRendered += ViewAddressBook_ContentRendered;
        }

        void editBook_MouseLeave(object sender, MouseEventArgs e) {
            shouldCaptureMouse = true;
            captureMouse();
        }

        void editBook_MouseEnter(object sender, MouseEventArgs e) {
            shouldCaptureMouse = false;
        }

        void ViewAddressBook_ContentRendered(object sender, System.EventArgs e) {
			captureMouse();
		}

		/// <summary>
		/// SubTree capture still routes mouse events to the window's child elements, so the list
		/// and buttons keep working.
		/// </summary>
		private void captureMouse() {
			if (Mouse.Captured != this) {
				Mouse.Capture(this, CaptureMode.SubTree);
			}
        }

        /// <summary>
        /// The popup closes before the edit window opens modally over the main window.
        /// </summary>
        void editBook_Click(object sender, RoutedEventArgs e) {
            this.Close();
            EditAddressBook window = new EditAddressBook();
            window.ShowModal(AppInfo.MainWindow);
        }

        void ViewAddressBook_Loaded(object sender, RoutedEventArgs e) {
            this.Focus();
            this.Left = pointOfTarget.X;
            this.Top = pointOfTarget.Y;
            // Top is the target's bottom edge. Left example: target X 400, width 40, LayoutRoot
            // width 300 and left margin 10, arrow right margin 20 gives 400 + (20 - 300 - 10 + 20)
            // + 15 = 145.
            this.Top = this.Top + targetElement.RenderSize.Height;
            this.Left = this.Left
                    + (((targetElement.RenderSize.Width / 2)
                        - LayoutRoot.ActualWidth
                        - LayoutRoot.Margin.Left)
                        + arrowTop.Margin.Right) + 15;
        }

        void close_Click(object sender, System.EventArgs e) {
            this.Close();
        }

        private void Bd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            Contact contact = viewAddressList.SelectedItem as Contact;

            // Contacts already among the recipients, or a selection that is not a Contact, add
            // nothing.
            if (contact != null && !Utils.IsInRecipients(contact)) {
                int position = getRecipientPosition();

                AppInfo.Mail.Recipients.Insert(position, new RecipientControl(contact));
            }
        }
        
        /// <summary>
        /// Index for a new recipient: 0 when the list is empty, otherwise before a last recipient
        /// in edit mode, else at the end. Example: 3 recipients, last one editing, gives 2.
        /// </summary>
        private int getRecipientPosition() {
            int i = 0;

            int count = AppInfo.Mail.Recipients.Count;
            if (count > 0) {
                if (AppInfo.Mail.Recipients[count - 1].IsEditMode) {
                    i = count - 1;
                } else {
                    i = count;
                }
            }
            return i;
        }

        /// <summary>
        /// Reached through the capture handler that Execute attaches for presses outside the
        /// captured window.
        /// </summary>
        private void onMouseDownOutsideWindow(object sender, MouseButtonEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Marks the event handled and recaptures unless the pointer is over the edit button.
        /// </summary>
        public void onMouseCaptureLost(object sender, MouseEventArgs e) {
            e.Handled = true;
            if (shouldCaptureMouse) {
                captureMouse();
            }
        }

        public void Execute() {
            MouseButtonEventHandler onMouseDownOutsideWindowEH = new MouseButtonEventHandler(onMouseDownOutsideWindow);
            MouseEventHandler onMouseCaptureLostEH = new MouseEventHandler(onMouseCaptureLost);
            try {
                Mouse.AddLostMouseCaptureHandler(this, onMouseCaptureLostEH);

                Mouse.AddPreviewMouseDownOutsideCapturedElementHandler(this, onMouseDownOutsideWindowEH);
                this.ShowModal(AppInfo.MainWindow);
            } finally {
                Mouse.RemovePreviewMouseDownOutsideCapturedElementHandler(this, onMouseDownOutsideWindowEH);

                Mouse.RemoveLostMouseCaptureHandler(this, onMouseCaptureLostEH);

                if (Mouse.Captured == this) {
                    Mouse.Capture(null);
                }
            }
        }
    }
}
