using System;

namespace PhotoMailer
{
	public static class Codeman // This class stores the version, registry and copyright informations.
	{
		#region Versioninfo

		/// <summary>
		/// The explicit values order the stages from Unstable (0) to Stable (6), so comparisons
		/// between stages follow release maturity.
		/// </summary>
		public enum VersionStates : int { Unstable = 0, Alpha = 1, Beta = 2, RC1 = 3, RC2 = 4, RC3 = 5, Stable = 6 }
		public static VersionStates VersionState = VersionStates.Stable; //~~Version State

		public static string ProductNumber = "0089"; //~~4-digit Product Nummer.

		#endregion Versioninfo

		#region File & Registry Constants

		public static string ObjectName = "PhotoMailer";
		public static string ModuleName = "MailSender";
		public static string VersionShort = "1.0.6"; // format: 0.0.0
		/// <summary>
		/// The number in parentheses repeats ProductNumber, and the first three parts repeat
		/// VersionShort; nothing links them, so edit them together.
		/// </summary>
		public static string VersionLong = "1.0.6.3 (0089)"; // format: 0.0.0.0
		public static string UpdateVersionShort = "1.0.6"; // format: 0.0.0
		public static string DisplayVersionShort = "1.0.6"; // format: 0.0.0
		public static string DisplayVersionLong = "1.0.6.3 (0089)"; // format: 0.0.0.0

		/// <summary>
		/// Gets or sets the name of the software registration key
		/// </summary>
		public static string WindowsRegistryKey = @"Software\Pelmerel\Pelmerel Photo Mailer";

		/// <summary>
		/// Gets or sets the name of the software registration key
		/// </summary>
		public static string WindowsRegistryKeyNoSoftware = @"Pelmerel\Pelmerel Photo Mailer";

		public static string ApplicationName = "Pelmerel Photo Mailer";
		/// <summary>
		/// This must stay equal to ApplicationName with the spaces removed.
		/// </summary>
		public static string ApplicationNameNoSpace = "PelmerelPhotoMailer";
		public static string ApplicationCompany = "Pelmerel";
		public static string ApplicationCopyright = "Copyright (C) 2008-2013 Pelmerel Technology GmbH Co. KG";

		#endregion File & Registry Constants

	}
}
