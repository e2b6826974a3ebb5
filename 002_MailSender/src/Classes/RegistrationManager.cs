/*
 * Adds and removes a per-user shell verb for files whose extensions are the names of the Extension
 * enum. For each such extension, every ProgID listed under HKEY_CLASSES_ROOT\.ext\OpenWithProgids
 * gets a key HKCU\Software\Classes\<ProgID>\shell\<caption>\command whose default value launches
 * this program with the file path. The caption is stored through RegistryManager so a later call
 * can find and delete the old verb. Static fields, including the shared registryKey, carry state
 * between the methods.
 */
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using static MailSender.Enumerations.Extensions;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Reflection;

namespace MailSender.Classes {
    public class RegistrationManager {
        static private readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger(); 


        const string sClasses = @"Software\Classes";

        /// <summary>
        /// The quoted assembly path followed by "%1", which the shell replaces with the chosen
        /// file's path.
        /// </summary>
        static string commandPath = @"""" + Assembly.GetExecutingAssembly().Location + @""" ""%1""";
        static string[] sFileEnding;
        static string sCaption;
        static RegistryKey registryKey;

		public static void registerFileExtensions(string caption) {
			sFileEnding = Enum.GetNames(typeof(Extension));

			// Removes the entries under the caption stored so far, before the new one is stored.
			unRegisterFileExtensions();
			// Must come after the unregister call, which reads the previously stored caption into
			// sCaption.
			sCaption = caption;
			RegistryManager.SetRegistrationCaption(caption);

			if (sFileEnding != null) {
				for (int i = 0; i < sFileEnding.Length; i++) {
					string[] supportedExtensions = getSupportedFileExtensionsLoad("." + sFileEnding[i]);

					if (supportedExtensions != null) {
						for (int r = 0; r < supportedExtensions.Length; r++) {
							registryKey =
							registryKey = Registry.CurrentUser.CreateSubKey(sClasses + @"\" + supportedExtensions[r] + @"\shell\" + sCaption + "\\command");
							registryKey.SetValue("", commandPath);
							registryKey.Close();
						}
					}
				}
				log.Info("registerFileExtensions: The extension could be added");
			} else {
				log.Info("registerFileExtensions: The extension could not be added");
            }
		}

		/// <summary>
		/// Returns the value names under the extension's OpenWithProgids key, each a ProgID, or
		/// null when that key is missing; the key is closed before returning.
		/// </summary>
		static string[] getSupportedFileExtensionsLoad(string sFileEnding) {
			registryKey = Registry.ClassesRoot.OpenSubKey(sFileEnding + @"\OpenWithProgids");
			if (registryKey != null) {
				using (registryKey)
					return registryKey.GetValueNames();
			}
			return null;
		}

		public static void unRegisterFileExtensions() {
			sFileEnding = Enum.GetNames(typeof(Extension));
			sCaption = RegistryManager.GetRegistrationCaption();

			if (sFileEnding != null) {
				for (int i = 0; i < sFileEnding.Length; i++) {
					string[] determinedExtensionEntries = getSupportedFileExtensionsLoad("." + sFileEnding[i]);
					if (determinedExtensionEntries != null) {
						for (int r = 0; r < determinedExtensionEntries.Length; r++) {
							try {
								// With no stored caption there is nothing to remove, so the entry
								// is skipped.
								if (sCaption != null) {
									// CreateSubKey opens the shell key, creating it if absent.
									registryKey = Registry.CurrentUser.CreateSubKey(sClasses + @"\" + determinedExtensionEntries[r] + @"\shell");

									string[] registeredApplications = registryKey.GetSubKeyNames();

									if (registeredApplications.Contains(sCaption)) {
										registryKey.DeleteSubKeyTree(sCaption);
									}
									registryKey.Close();
								}
                            } catch (Exception ex) {
                                // A failure on one ProgID is logged, and the loop goes on with the
                                // next.
                                log.Error("unRegisterFileExtensions");
                                log.Exception(ex);
                            }
						}
					}
				}
			} else {
				log.Info("unRegisterFileExtensions: The extension could not be deleted");
            }
		}
    }
}
