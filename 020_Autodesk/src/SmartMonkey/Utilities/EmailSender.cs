namespace Autodesk.SmartMonkey.Utilities
{
    using System;
    using System.Windows;
    using Autodesk.SmartMonkey.Resources;
    using Autodesk.SmartMonkey.Utility;
    using Autodesk.UserControls;


    /// <summary>
    /// The Email Sender
    /// </summary>
    public class EmailSender : IEmailSender
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EmailSender" /> class.
        /// </summary>
        private EmailSender()
        {
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static EmailSender Instance
        {
            // This is the single shared instance, created with the type. The private constructor
            // prevents others.
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// the instance
        /// </summary>
        private static readonly EmailSender instance = new EmailSender();


        /// <summary>
        /// Send Email
        /// </summary>
        /// <param name="mailTo">mail to link</param>
        public void SendEmail(string mailTo)
        {
            try
            {
                // Process.Start hands the mailto: URI to the shell's registered mail handler.
                // Failures, such as there being no handler, are only logged.
                System.Diagnostics.Process.Start("mailto:" + mailTo);
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(typeof(EmailSender), ex.ToString(), ex);
            }
        }

        /// <summary>
        /// Send Email With Alert
        /// </summary>
        /// <param name="mailTo">mail to link</param>
        /// <param name="parent">parent control object</param>
        public void SendEmailWithAlert(string mailTo, DependencyObject parent)
        {
            try
            {
                // This is the same launch as SendEmail, but a failure also shows an error box
                // parented to the given control.
                System.Diagnostics.Process.Start("mailto:" + mailTo);
            }
            catch (Exception ex)
            {
                LogUtilities.LogWarn(typeof(EmailSender), ex.ToString(), ex);
                SmartMonkeyMessageBox.ShowErrorMessage(Resources.NoEmailClient, parent);
            }
        }
    }
}
