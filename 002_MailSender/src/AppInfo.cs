/*
 * Holds application-wide state as static properties shared by windows and controls. This includes
 * the current mail, the main window, the wizards, the settings navigation control, fixed item
 * sizes and random generators. Values live as long as the process and hold whatever was last
 * assigned. For example, AccountSettings sets AccountSetWizard and SettingNavigation when it opens
 * and nulls the wizard when it closes. SettingNavigationControl then reads the wizard back
 * whenever its Previous or Next button is clicked.
 */
using System;
using System.Collections.Generic;
using Common.Wizard.Interfaces;

namespace MailSender
{
    public static class AppInfo
    {
        private static bool isBeginSetting = false;
        public static bool IsBeginSetting
        {
            get { return isBeginSetting; }
            set{ isBeginSetting = value; }
        }

        /// <summary>
        /// Starts as an empty list, and the setter can replace the whole list rather than its
        /// contents.
        /// </summary>
        private static List<Common.IWizardPage> updateList = new List<Common.IWizardPage>();
        public static List<Common.IWizardPage> UpdateList
        {
            get { return updateList; }
            set { updateList = value; }
        }

        private static int qualityDimValue = 4; // default value (range: 0 - 4)
        public static int QualityDimValue
        {
            get { return qualityDimValue; }
            set { qualityDimValue = value; }
        }

        /// <summary>
        /// Five steps, one for each value in QualityDimValue's 0–4 range.
        /// </summary>
        private static Classes.QualityStep[] qualitySteps = new Classes.QualityStep[] {
             new Classes.QualityStep(60, 0.7, 800),
             new Classes.QualityStep(70, 0.8, 1024),
             new Classes.QualityStep(80, 0.85, 1280),
             new Classes.QualityStep(90, 0.9, 1600),
             new Classes.QualityStep(95, 1, 0)
        };

        public static Classes.QualityStep[] QualitySteps
        {
            get { return qualitySteps; }
        }
        private static MailInfo mail = new MailInfo();

        public static MailInfo Mail
        {
            get { return AppInfo.mail; }
            set { AppInfo.mail = value; }
        }

        /// <summary>
        /// Each generator starts from seed 1, so its sequence is the same on every run. The three
        /// generators also yield identical values when they are called in step.
        /// </summary>
        private static Random rotateItemRandom = new Random(1);

        public static Random RotateItemRandom
        {
            get { return AppInfo.rotateItemRandom; }
        }

        private static Random rotateTesaRandom = new Random(1);

        public static Random RotateTesaRandom
        {
            get { return AppInfo.rotateTesaRandom; }
        }

        private static Random teasRandom = new Random(1);

        /// <summary>
        /// Allgemeiner Zufallszahlengenerator für die Tesas
        /// </summary>
        public static Random TesaRandom
        {
            get { return AppInfo.teasRandom; }
        }

        private static MainWindow mainWindow;

        public static MainWindow MainWindow
        {
            get { return AppInfo.mainWindow; }
            set { AppInfo.mainWindow = value; }
        }

        private static IWizard wizard;
        /// <summary>
        /// Gets or sets the wizard when is wanted.
        /// </summary>
        public static IWizard Wizard
        {
            get { return AppInfo.wizard; }
            set { AppInfo.wizard = value; }
        }

        private static bool isWizardShown = false;

        public static bool IsWizardShown
        {
            set { AppInfo.isWizardShown = value; }
            get { return AppInfo.isWizardShown; }
        }

        private static WizardNavigationControl naviControl;

        public static WizardNavigationControl WizardNavigationControl
        {
            get { return AppInfo.naviControl; }
            set { AppInfo.naviControl = value; }
        }

        /// <summary>
        /// Set by AccountSettings while its window is open and set back to null when that window
        /// closes. SettingNavigationControl's Previous and Next buttons call through it.
        /// </summary>
        private static IWizard accountSetWizard;

        public static IWizard AccountSetWizard
        {
            get
            {
                return accountSetWizard;
            }
            set
            {
                accountSetWizard = value;
            }
        }

        private static IWizard contactSetWizard;

        public static IWizard ContactSetWizard
        {
            get
            {
                return contactSetWizard;
            }
            set
            {
                contactSetWizard = value;
            }
        }

        /// <summary>
        /// Points to the navigation control of the most recently opened AccountSettings window;
        /// closing that window does not clear it.
        /// </summary>
        private static SettingNavigationControl setNavi;

        public static SettingNavigationControl SettingNavigation
        {
            get
            {
                return setNavi;
            }
            set
            {
                setNavi = value;
            }
        }

        private static double normalItemHeight = 200;

        public static double NormalItemHeight
        {
            get
            {
                return normalItemHeight;
            }
        }

        private static double normalItemWidth = 185;

        public static double NormalItemWidth
        {
            get
            {
                return normalItemWidth;
            }
        }

        private static double smallitemWidth = 92;

        public static double SmallItemWidth
        {
            get { return AppInfo.smallitemWidth; }
        }

        private static double scaleValueDelete = 0.6;

        public static double ScaleDelete
        {
            get { return AppInfo.scaleValueDelete; }
        }

        /// <summary>
        /// Initialised from Codeman.ObjectName when AppInfo is first used, and replaceable through
        /// the setter.
        /// </summary>
        private static string encryptionKey = Codeman.ObjectName;

        public static string EncryptionKey
        {
            get { return AppInfo.encryptionKey; }
            set { AppInfo.encryptionKey = value; }
        }

        /// <summary>
        /// Built on every read. The localized caption is fetched together with its fallback text,
        /// and %APPNAME% is replaced by Codeman.ApplicationName, so "Open with %APPNAME%" becomes
        /// "Open with " followed by that name.
        /// </summary>
        public static string RegistrationCaption
        {
            get
            {
                string caption = Ash_Lang2.Interop.Lang._("mailsender.appinfo.registrationCaption", "Open with %APPNAME%");
                return caption.Replace("%APPNAME%", Codeman.ApplicationName);
            }
        }
    }
}
