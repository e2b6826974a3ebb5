/*
 * Handles the attachment list of the current mail held in AppInfo.Mail: pictures are added by
 * choosing files or a folder in a dialog, and removed by matching names. Both adding paths pass
 * the chosen paths to App.setNewArgs with true instead of editing the list here. Removal edits
 * AppInfo.Mail.Attachments and AppInfo.Mail.LargeAttachments directly and then refreshes the
 * message size label through the shared Update instance. The folder dialog reads and writes the
 * last used folder through RegistryManager, so each call starts where the previous successful one
 * ended.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Ash_Lang2.Interop;
using static MailSender.Enumerations.Extensions;
using System.IO;
using MailSender.Enumerations;
using Common.Logging.Classes;

namespace MailSender.Classes
{
    /// <summary>
    /// Class to handle the files that
    /// will be attachments
    /// </summary>
    public class ListBoxItemManager
    {
        private static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Delete a file from a listbox
        /// </summary>
        /// <param name="image"></param>
        public void DeleteFromListBox(ImageAttachment image, bool doUpdate = true)
        {
            // Init
            int index = -1;

            // if it is empty.
            if (image != null)
            {
                // Find the position
                for (int i = 0; i < AppInfo.Mail.Attachments.Count; i++)
                {
                    // Check
                    if (checkImages(AppInfo.Mail.Attachments[i] as ImageAttachment, image))
                    {
                        // The loop does not stop at a match, so index ends at the last attachment
                        // whose name matches. Only that one entry is removed: with matches at
                        // positions 1 and 4, position 4 goes.
                        index = i;
                    }
                }

                // Remove
                try
                {
                    // index stays -1 when nothing matched, and then the list is left unchanged.
                    if (index >= 0)
                    {
                        AppInfo.Mail.Attachments.RemoveAt(index);
                    }
                }
                catch (Exception e)
                {
                    // A failing removal is only logged; the large attachment list is still
                    // searched and the label still refreshed.
                    log.Info("Remove from attachment list.");
                    log.Exception(e);
                }

                // Remove large attachments (if exists)
                if (AppInfo.Mail.LargeAttachments.Count > 0)
                {
                    log.Info("Oversize photo list - Start");
                    index = -1;
                    // The same last-match search runs again on the large attachment list, with
                    // index reset to -1, so a picture found in both lists is removed from each.
                    for (int i = 0; i < AppInfo.Mail.LargeAttachments.Count; i++)
                    {
                        // Check
                        if (checkImages(AppInfo.Mail.LargeAttachments[i] as ImageAttachment, image))
                        {
                            index = i;

                            log.Info("Name: " + image.SourceUri + "; Index: " + index);
                        }
                    }
                    try
                    {
                        if (index >= 0)
                        {
                            AppInfo.Mail.LargeAttachments.RemoveAt(index);
                        }
                        log.Info("Oversize photo list - End");
                    }
                    catch (Exception e)
                    {
                        log.Info("Remove from lagre attachment list.");
                        log.Exception(e);
                    }
                }


                // Add arguments
                if (doUpdate)
                {
                    // With doUpdate set to false the size label is not refreshed, and the caller
                    // has to refresh it.
                    update.UpdateMessageSizeLabel();
                }
            }
        }

        /// <summary>
        /// Methode to check 2 images
        /// </summary>
        /// <param name="imageItem"></param>
        /// <param name="selectedItem"></param>
        /// <returns></returns>
        private bool checkImages(ImageAttachment imageItem, ImageAttachment selectedItem)
        {
            //Init
            bool returnvalue = true;

            // Check
            if (!imageItem.NameWithoutExtension.Equals(selectedItem.NameWithoutExtension))
            {
                // Two images match whenever their NameWithoutExtension values are equal under
                // ordinal, case-sensitive string comparison; nothing else about them is compared.
                returnvalue = false;
            }

            // Return
            return returnvalue;
        }

        /// <summary>
        /// Add new directory
        /// </summary>
        public void AddFolderToListBox()
        {
            // Open the explorer
            string openExplorer = openExplorerFolder();

            // If the data is not empty
            if (openExplorer != null)
            {
                // CreateImages
                string[] addFolder = new string[] { openExplorer };
                // FileListManager is given a one-item array holding the chosen folder, and its
                // Filelist result decides whether anything is added.
                FileListManager fileOpenHelper = new FileListManager(addFolder);
                List<string> fileList = fileOpenHelper.Filelist();

                // Add filelist - Should hold at least one photo
                if (fileList.Count > 0)
                {
                    log.Info("Add pictures via 'Add Folder'");
                    // If Filelist returns no paths, nothing is passed on and nothing is logged.
                    App.setNewArgs(fileList.ToArray(), true);
                }
            }
        }

        /// <summary>
        /// Add new picture to the list.
        /// </summary>
        public void AddFileToListBox()
        {
            // Open the explorer
            string[] openExplorer = openExplorerFile();
            
            // If the data is not empty
            if (openExplorer.Length > 0)
            {
                log.Info("Add pictures via 'Add File'");
                // The dialog result is not checked; a cancelled dialog leaves FileNames empty, so
                // the Length test is what skips adding.
                App.setNewArgs(openExplorer, true);
            }
        }

        /// <summary>
        /// Open the file browser to add a file.
        /// </summary>
        /// <returns></returns>
        private string[] openExplorerFile()
        {
            OpenFileDialog ofd = new OpenFileDialog();
            string files = "";

            // Raw filter
            foreach (string ext in Enum.GetNames(typeof(Extension)))
            {
                if (files.Length > 0)
                {
                    files += ";";
                }
                // Builds a semicolon-separated pattern from every Extension name, with no
                // separator before the first one. For names A and B this gives *.A;*.B.
                files += "*." + ext;
            }

            // The text before the bar is the label shown in the dialog and the part after it is
            // the pattern list, giving Images|*.A;*.B for the example above.
            ofd.Filter = "Images|" + files;
            ofd.Multiselect = true;
            ofd.Title = Lang._("mailsender.listBoxManager.explorerFile", "Select the pictures that you want to send");

            
            // The using block disposes the dialog after FileNames has been read, even though the
            // method returns from inside it.
            using (ofd)
            {
                ofd.ShowDialog();

                return ofd.FileNames;
            }
        }

        /// <summary>
        /// Open the folder browser to add a folder
        /// </summary>
        /// <returns></returns>
        private string openExplorerFolder()
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();

            // The dialog opens in the folder stored by the last successful call.
            fbd.SelectedPath = RegistryManager.GetSelectedFolder();
            fbd.ShowNewFolderButton = false;
            fbd.Description = Lang._("mailsender.listBoxManager.explorerFolder", "Select the directory that you want to send");

            using (fbd)
            {
                DialogResult result = fbd.ShowDialog();

                bool res = (result != System.Windows.Forms.DialogResult.Cancel);

                // Cancel and an empty selected path both give null, which AddFolderToListBox
                // treats as nothing to add.
                if (res && fbd.SelectedPath != "")
                {
                    // Only a confirmed, non-empty choice is stored, so after a cancel the earlier
                    // folder is kept for next time.
                    RegistryManager.SetSelectedFolder(fbd.SelectedPath);
                    return fbd.SelectedPath;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Main method to update
        /// </summary>
        private Update update = new Update();
    }
}
