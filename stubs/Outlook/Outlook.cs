// Stand-in for the Outlook program. Outlook is not on this machine, so starting it fails as it
// does without Outlook, unless MAILSENDER_OUTLOOK_CONTACTS names a text file: then its default
// contacts folder holds one contact a line, "address type;address;first name;last name".
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// ApplicationClass is application, session, folder and item list at once: Session,
    /// GetDefaultFolder and Items return the object itself, and each enumeration reads the contacts
    /// file again.
    /// </summary>
    public enum OlDefaultFolders
    {
        olFolderContacts = 10,
    }

    public interface Application
    {
        NameSpace Session { get; }
    }

    public interface NameSpace
    {
        MAPIFolder GetDefaultFolder(OlDefaultFolders folder);
    }

    public interface MAPIFolder
    {
        Items Items { get; }
    }

    public interface Items : IEnumerable
    {
    }

    public interface ContactItem
    {
        string Email1AddressType { get; }

        string Email1Address { get; }

        string FirstName { get; }

        string LastName { get; }
    }

    public class ApplicationClass : Application, NameSpace, MAPIFolder, Items
    {
        private readonly string contactsFile = Environment.GetEnvironmentVariable("MAILSENDER_OUTLOOK_CONTACTS");

        public ApplicationClass()
        {
            if (string.IsNullOrEmpty(contactsFile) || !File.Exists(contactsFile))
                throw new COMException("Outlook is not installed.", unchecked((int)0x80040154));
        }

        public NameSpace Session { get { return this; } }

        public Items Items { get { return this; } }

        /// <summary>
        /// The folder argument is ignored here, unlike Outlook, which returns the folder asked for.
        /// </summary>
        public MAPIFolder GetDefaultFolder(OlDefaultFolders folder)
        {
            return this;
        }

        public IEnumerator GetEnumerator()
        {
            return File.ReadAllLines(contactsFile)
                .Where(line => line.Trim().Length > 0)
                .Select(line => new Contact(line.Split(';')))
                .GetEnumerator();
        }

        private class Contact : ContactItem
        {
            private readonly string[] fields;

            public Contact(string[] fields)
            {
                this.fields = fields;
            }

            private string Field(int index)
            {
                return index < fields.Length ? fields[index].Trim() : null;
            }

            public string Email1AddressType { get { return Field(0); } }

            public string Email1Address { get { return Field(1); } }

            public string FirstName { get { return Field(2); } }

            public string LastName { get { return Field(3); } }
        }
    }
}
