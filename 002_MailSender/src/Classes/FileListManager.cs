/*
 * Turns a set of paths into a flat list of files whose extension matches a name in the Extension
 * enumeration. Each directory path is expanded by subFolders into itself plus every reachable
 * subfolder, and the files directly inside each of those are tested. A path that is not a
 * directory is tested as a single file. Failures are logged, and most of them also add a display
 * name to the shared AppInfo.Mail.FailedFiles list, which decides whether the failure dialog
 * appears at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Peru;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MailSender.Classes
{
    public class FileListManager
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        private String[] folder;

        /// <summary>
        /// Matches are appended here and the list is never cleared, so a second call to Filelist on
        /// the same instance returns the earlier matches again plus the new ones.
        /// </summary>
        private List<String> picturePathes = new List<String>();

        public FileListManager(String[] folder)
        {
            this.folder = folder;
        }

        public List<String> Filelist()
        {
            if (folder != null)
            {
                foreach (string pPath in folder)
                {
                    if (Directory.Exists(pPath))
                    {
                        // subFolders runs outside the try below, so an exception other than
                        // UnauthorizedAccessException raised while walking the tree leaves
                        // Filelist.
                        List<String> subFolder = subFolders(pPath);
                        foreach (String subFolderPath in subFolder)
                        {
                            try
                            {
                                String[] pfad = Directory.GetFiles(subFolderPath);
                                for (int i = 0; i < pfad.Length; i++)
                                {
                                    FileInfo info = new FileInfo(pfad[i]);
                                    foreach (String extension in Enum.GetNames(typeof(MailSender.Enumerations.Extensions.Extension)))
                                    {
                                        // A file matches when its lowercased extension equals a
                                        // dot plus an enum name, so only enum names written in
                                        // lowercase can match; names starting with '$' are
                                        // skipped. A file reached through two of the given paths
                                        // is added twice.
                                        if (info.Extension.ToLower().Equals("." + extension) && !info.Name.StartsWith("$"))
                                        {
                                            picturePathes.Add(pfad[i]);
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (UnauthorizedAccessException)
                            {
                                // Folders that deny access are only logged and are not added to
                                // the failed files shown to the user.
                                log.Info("Isn't ImageBitmap(Unauthorized): " + subFolderPath);
                            }
                            catch (Exception ex)
                            {
                                log.Info("Isn't ImageBitmap: " + subFolderPath);
                                log.Exception(ex);
                                Peru.Uri uri = new Peru.Uri(subFolderPath);
                                AppInfo.Mail.FailedFiles.Add(Utils.GenerateDisplayName(uri, true));
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            FileInfo info = new FileInfo(pPath);
                            foreach (String extension in Enum.GetNames(typeof(MailSender.Enumerations.Extensions.Extension)))
                            {
                                if (info.Extension.ToLower().Equals("." + extension) && !info.Name.StartsWith("$"))
                                {
                                    picturePathes.Add(pPath);
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Info("Isn't ImageBitmap: " + pPath);
                            log.Exception(ex);
                            Peru.Uri uri = new Peru.Uri(pPath);
                            AppInfo.Mail.FailedFiles.Add(Utils.GenerateDisplayName(uri, true));
                        }
                    }
                }
            }

            //Show FailedFilesWindow
            if (AppInfo.Mail.FailedFiles.Count > 0 && picturePathes.Count == 0)
            {
                // The dialog appears only when something failed and nothing matched; with at least
                // one match, failures stay in FailedFiles without being shown.
                FailedFilesDialog dialog = new FailedFilesDialog();
                dialog.ShowModal(AppInfo.MainWindow);
            }

            return picturePathes;
        }

        /// <summary>
        /// Breadth-first walk that uses the list itself as the queue: index marks the next folder
        /// to expand and children are appended at the end. Example: root with children A and B,
        /// where A holds C, yields root, A, B, C.
        /// </summary>
        private List<String> subFolders(String path)
        {
            List<String> sf = new List<String>();
            sf.Add(path);

            int index = 0;
            while (index < sf.Count)
            {
                try
                {
                    String actualPath = sf[index];
                    DirectoryInfo dInfo = new DirectoryInfo(actualPath);

                    //ReparsePoints are Symbolic Links to other folders
                    //Do not load Directories INDEXED Yes --> hasFlag(Directory) && !hasFlag(ReparsePoint) && !hasFlag(NotContentIndexed)
                    if (dInfo.Attributes.HasFlag(FileAttributes.Directory) && !dInfo.Attributes.HasFlag(FileAttributes.ReparsePoint) && !dInfo.Attributes.HasFlag(FileAttributes.NotContentIndexed))
                    {
                        // A folder that is a reparse point or marked NotContentIndexed stays in
                        // the list, so its own files are still scanned, but its subfolders are not
                        // added.
                        String[] subDir = Directory.GetDirectories(actualPath);
                        if (subDir.Length > 0)
                        {
                            for (int i = 0; i < subDir.Length; i++)
                            {
                                sf.Add(subDir[i]);
                            }
                        }
                    }
                    index++;
                }
                catch (UnauthorizedAccessException ex)
                {
                    log.Exception(ex);
                    // Advancing here on an access error keeps the loop from retrying the same
                    // folder forever.
                    index++;
                }
            }

            return sf;
        }
    }
}
