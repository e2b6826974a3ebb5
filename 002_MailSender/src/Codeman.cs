using System.Windows.Controls;

namespace MailSender
{
    public static class Codeman
    {
        public enum VersionStates { Unstable, Alpha, Beta, RC1, RC2, RC3, Stable };

        public static VersionStates VersionState = VersionStates.Stable;

        public static string ProductNumber      = "0089";
        public static string ObjectName         = "PhotoMailer";
        public static string ModuleName         = "MailSender";

        public static string VersionShort       = "1.0.8";
        public static string VersionLong        = "1.0.8.2 (0089)";

        /// <summary>
        /// Kept separate from VersionShort so the version used for updates and the shown version
        /// can differ from the build version, though all three currently match.
        /// </summary>
        public static string UpdateVersionShort   = "1.0.8";

        public static string DisplayVersionShort  = "1.0.8";
        public static string DisplayVersionLong   = "1.0.8.2 (0089)";

        public static string WindowsRegistryKey = @"Software\Pelmerel\Pelmerel Photo Mailer";
        /// <summary>
        /// The same path as WindowsRegistryKey with the leading "Software\" segment removed.
        /// </summary>
        public static string WindowsRegistryKeyNoSoftware = @"Pelmerel\Pelmerel Photo Mailer";

        public static string ApplicationName    = "Pelmerel Photo Mailer";
        public static string ApplicationNameNoSpace = "PelmerelPhotoMailer";

        public static string ApplicationCompany = "Pelmerel";
        public static string ApplicationCopyright = "Copyright (C) 2008-2015 Pelmerel Technology GmbH Co. KG";
    }
}
