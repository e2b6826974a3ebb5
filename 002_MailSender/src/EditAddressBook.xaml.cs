/*
 * An address book window that hosts a two-page contact wizard over the blurred main window. init
 * builds a new shared contact wizard and links the contact management page and the contact setting
 * page into a loop. It also wires their events: the management page can blur this window, and its
 * OK closes the window with a true result. Hovering the help image raises HelpWindowShow for both
 * pages. Every close path removes the main window's blur.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Resources;
using Common;
using Ash_Lang2.Interop;

namespace MailSender
{
    public partial class EditAddressBook :  ChromelessWindow
    {
        public delegate void HelpWindowShowHandler(bool isShow);
        public event HelpWindowShowHandler HelpWindowShow;

        /// <summary>
        /// Opacity of the help image while the mouse is away from it; it is also the starting
        /// value.
        /// </summary>
        double opacityValue = 0.5;

        public EditAddressBook()
        {
            InitializeComponent();
            Init();
            Resizable = false;
            Moveable = false;

            if (AppInfo.MainWindow.WindowState == WindowState.Maximized)
                Topmost = true;

            init();
            Closed += new EventHandler(AddressBook_Closed);

            AppInfo.MainWindow.WindowsBlurEffect(true);
            CenterOnParent(AppInfo.MainWindow);
        }

        void AddressBook_Closed(object sender, EventArgs e)
        {
            // Passes false so only the blur and Topmost are reset; DialogResult is set only on the
            // OK path.
            closeAddressBook(false);
        }

        private void init()
        {
            help.MouseLeave += new MouseEventHandler(opacity_MouseLeave);
            help.MouseEnter += new MouseEventHandler(opacity_MouseEnter);
            
            // Each window creates a fresh wizard in this static field, and the pages' button and
            // help handlers reach the wizard through it.
            AppInfo.ContactSetWizard = new Common.Wizard.DefaultWizard();
            Common.IWizardPage newContact = new ContactManagement();
            ContactManagement man = newContact as ContactManagement;
            man.EditAddressBookBlurEffect += new ContactManagement.EditAddressBookBlurEffectHandler(manage_EditAddressBookBlurEffect);
            man.OkClick += new ContactManagement.OkClickHandler(manage_OkClick);
            man.SetHelpWindow(this);

            Common.IWizardPage contactSetting = new ContactSetting();
            ContactSetting man2 = contactSetting as ContactSetting;
            man2.SetHelpWindow(this);

            newContact.Prev = null;
            newContact.Next = contactSetting;

            contactSetting.Prev = newContact;
            // The setting page's Next loops back to the management page, so applying a contact
            // returns to the list.
            contactSetting.Next = newContact;
            AppInfo.ContactSetWizard.CurrentPage = newContact;
            AppInfo.ContactSetWizard.HideNavigationControl(false);
            AppInfo.ContactSetWizard.HideTitle(false);
            wizardControl.Content = AppInfo.ContactSetWizard;
            help.Opacity = opacityValue;
        }

        private void closeAddressBook(bool isNaviClose)
        {
            AppInfo.MainWindow.WindowsBlurEffect(false);
            Topmost = false;
            if(isNaviClose){
                // For a window opened with ShowDialog, setting this closes it. That raises Closed,
                // which calls this method again with false and repeats only the blur and Topmost
                // reset.
                DialogResult = true;
            }
        }

        private void manage_OkClick()
        {
            closeAddressBook(true);
        }

        private void opacity_MouseLeave(object sender, MouseEventArgs e)
        {
            Image img = sender as Image;
            img.Opacity = opacityValue;
            // Both wizard pages subscribed during init; each one reacts only while it is the
            // current page.
            HelpWindowShow(false);
        }

        private void opacity_MouseEnter(object sender, MouseEventArgs e)
        {
            Image img = sender as Image;
            img.Opacity = 1;
            HelpWindowShow(true);
        }

        private void manage_EditAddressBookBlurEffect(bool isBlurEffect)
        {
            if (isBlurEffect)
            {
                BlurEffect eff = new BlurEffect();
                // A radius of 4 softens this window while the management page asks for it.
                eff.Radius = 4;
                this.Effect = eff;
            }
            else
            {
                this.Effect = null;
            }
        }
    }
}
