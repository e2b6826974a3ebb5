/*
 * A window that lists the contacts offered for import, wrapping each one as an ImportContact bound
 * to the list. On OK it hands the whole list to the ImportContacts subscriber and uses that
 * handler's boolean as the dialog result. Cancel and the close button both end with false. Each
 * path clears Topmost first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Office.Interop.Outlook;
using Common;
using Ash_Lang2.Interop;
using MailSender.Classes;
using MailSender.Interfaces;
using Common.Logging.Interfaces;

namespace MailSender
{
    public partial class ImportContactList : Common.ChromelessWindow
    {
        public delegate bool ImportContactsHandler(List<ImportContact> contacts);
        public event ImportContactsHandler ImportContacts;
        
        /// <summary>
        /// The same list is shown as ItemsSource and passed to the handler, so the handler sees the
        /// items as the list shows them.
        /// </summary>
        List<ImportContact> contacts = new List<ImportContact>();

        public ImportContactList(List<IContact> imports)
        {
            InitializeComponent();
            Init();
            Moveable = false;
            Resizable = false;

            // Kept above the address book, which is Topmost over a maximized main window; the
            // close paths clear this.
            if (AppInfo.MainWindow.WindowState == WindowState.Maximized)
                Topmost = true;

            CenterOnParent(AppInfo.MainWindow);
            
            // The loop casts each IContact to Contact, so every item must be a Contact or the cast
            // throws.
            foreach(Contact c in imports)
            {
                contacts.Add(new ImportContact(c));
            }

            init();
        }

        private void init()
        {
            importList.ItemsSource = contacts;
            ok.Click += new EventHandler(ok_Click);
            cancel.Click += new EventHandler(close_Click);
            closeButton.Click += new EventHandler(close_Click);
        }

        void close_Click(object sender, EventArgs e)
        {
            Topmost = false;
            DialogResult = false;
        }
      
        void ok_Click(object sender, EventArgs e)
        {
            Topmost = false;
            // For example, a handler that returns false closes the window with a false result even
            // though OK was pressed.
            if (ImportContacts(contacts))
            {
                DialogResult = true;
            }
            else
            {
                DialogResult = false;
            }
        }
    }
}
