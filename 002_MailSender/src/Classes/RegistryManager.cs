/*
 * Reads and writes the application's per-user settings as values under HKEY_CURRENT_USER at
 * Codeman.WindowsRegistryKey. Setters open the key with CreateSubKey, which creates it when
 * absent. Getters use OpenSubKey, which returns null for a missing key, and each getter then
 * returns its own fallback. Every call reassigns the shared static registryKey field, so it only
 * ever holds the key from the latest call.
 */
using System;
using Microsoft.Win32;

namespace MailSender.Classes
{
    public class RegistryManager
    {
        private static RegistryKey registryKey;

        /// <summary>
        /// The current account index goes into a separate Accounts subkey, stored as a DWORD so it
        /// reads back as an int.
        /// </summary>
        public static void SetCurrentAccount(int index)
        {
            registryKey = Registry.CurrentUser.CreateSubKey(Codeman.WindowsRegistryKey + @"\Accounts");
            registryKey.SetValue("Current", index, RegistryValueKind.DWord);
        }

        public static void SetQualityDimValue(int value)
        {
            registryKey = Registry.CurrentUser.CreateSubKey(Codeman.WindowsRegistryKey);
            registryKey.SetValue("qualityDimValue", value, RegistryValueKind.DWord);
        }

        public static int GetQualityDimValue()
        {
            registryKey = Registry.CurrentUser.OpenSubKey(Codeman.WindowsRegistryKey);
            if (registryKey != null)
            {
                // The fallbacks differ: with the key present but the value missing the result is
                // 4, and with the key missing it is 0. The stored value must be a DWORD for the
                // int cast to succeed.
                return (int)registryKey.GetValue("qualityDimValue", 4);
            }
            else
            {
                return 0;
            }
        }

        public static void FirstStart(bool isFirststart)
        {
            registryKey = Registry.CurrentUser.CreateSubKey(Codeman.WindowsRegistryKey);
            // A bool passed to SetValue is stored as the text "True" or "False", which is why
            // IsFirstStart parses it with Convert.ToBoolean.
            registryKey.SetValue("firstStart", isFirststart);
        }

        public static bool IsFirstStart()
        {
            registryKey = Registry.CurrentUser.OpenSubKey(Codeman.WindowsRegistryKey);
            if (registryKey != null)
            {
                // Defaults to "False" when the value is missing and to false when the key is
                // missing.
                return Convert.ToBoolean(registryKey.GetValue("firstStart", "False"));
            }
            else
            {
                return false;
            }
        }

        public static string GetSignature()
        {
            registryKey = Registry.CurrentUser.OpenSubKey(Codeman.WindowsRegistryKey);
            if (registryKey != null)
            {
                // Null when no signature has been saved or the key is absent.
                return (string)registryKey.GetValue("signature", null);
            }
            else
            {
                return null;
            }
        }

        public static void SetSignature(string signature)
        {
            registryKey = Registry.CurrentUser.CreateSubKey(Codeman.WindowsRegistryKey);
            registryKey.SetValue("signature", signature);
        }

        public static string GetLanguageID(string alternative)
        {
            registryKey = Registry.CurrentUser.OpenSubKey(Codeman.WindowsRegistryKey);
            if (registryKey != null)
            {
                return (string)registryKey.GetValue("langID", alternative);
            }
            else
            {
                return alternative;
            }
        }

        public static void SetLanguageID()
        {
            registryKey = Registry.CurrentUser.CreateSubKey(Codeman.WindowsRegistryKey);
            // The value written is always Ash_Lang2.AshLangManager.CurrentLanguage.FullID, never a caller's
            // argument.
            registryKey.SetValue("langID", Ash_Lang2.AshLangManager.CurrentLanguage.FullID);
        }

        public static string GetSelectedFolder()
        {
            registryKey = Registry.CurrentUser.OpenSubKey(Codeman.WindowsRegistryKey);
            if (registryKey != null)
            {
                // An empty string, not null, means no folder has been remembered.
                return (string)registryKey.GetValue("lastFolder", "");
            }
            else
            {
                return "";
            }
        }

        public static void SetSelectedFolder(string folderPath)
        {
            registryKey = Registry.CurrentUser.CreateSubKey(Codeman.WindowsRegistryKey);
            registryKey.SetValue("lastFolder", folderPath);
        }

        public static string GetRegistrationCaption()
        {
            registryKey = Registry.CurrentUser.OpenSubKey(Codeman.WindowsRegistryKey);
            if (registryKey != null)
            {
                // A missing value yields the built-in caption, but a missing key yields null, so
                // callers see different results for the two cases.
                return (string)registryKey.GetValue("openWith", "Open with MailSender");
            }
            else
            {
                return null;
            }
        }

        public static bool IsRegistrationCaptionSet()
        {
            string regKey = null;
            registryKey = Registry.CurrentUser.OpenSubKey(Codeman.WindowsRegistryKey);
            if (registryKey != null)
            {
                // Unlike GetRegistrationCaption, this reads with a null default, so only an
                // openWith value that is actually stored counts as set.
                regKey = (string)registryKey.GetValue("openWith", null);
            }
            if (regKey != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static void SetRegistrationCaption(string registCaption)
        {
            registryKey = Registry.CurrentUser.CreateSubKey(Codeman.WindowsRegistryKey);
            registryKey.SetValue("openWith", registCaption);
        }

        public static int GetApplicationHeight()
        {
            registryKey = Registry.CurrentUser.OpenSubKey(Codeman.WindowsRegistryKey);
            // SetApplicationHeight stores an int, which SetValue writes as a DWORD, so the cast
            // back to int holds. A result of 0 stands for no stored size, whether the key or the
            // value is missing.
            return registryKey != null ? (int)registryKey.GetValue("appHeight", 0): 0;
        }


        public static void SetApplicationHeight(int height)
        {
            registryKey = Registry.CurrentUser.CreateSubKey(Codeman.WindowsRegistryKey);
            registryKey.SetValue("appHeight", height);
        }


        public static int GetApplicationWidth()
        {
            registryKey = Registry.CurrentUser.OpenSubKey(Codeman.WindowsRegistryKey);
            return registryKey != null ? (int)registryKey.GetValue("appWidth", 0): 0;
        }


        public static void SetApplicationWidth(int width)
        {
            registryKey = Registry.CurrentUser.CreateSubKey(Codeman.WindowsRegistryKey);
            registryKey.SetValue("appWidth", width);
        }


    }
}
