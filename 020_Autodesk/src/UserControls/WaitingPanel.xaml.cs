using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Autodesk.SmartMonkey.API;
using Autodesk.SmartMonkey.Service.Interface;
using SharedResources = Autodesk.SmartMonkey.Resources.Resources;

namespace Autodesk.UserControls
{
    /// <summary>
    /// Covers the panel until the user is signed in: it tells the sign-in's state and signs in again on request.
    /// </summary>
    public partial class WaitingPanel : UserControl
    {
        private readonly ISignInManager m_signInManager = ServiceFactory.CreateSignInManager();

        public WaitingPanel()
        {
            InitializeComponent();

            // Subscribed before the first refresh below, so a change between the two is not
            // missed.
            m_signInManager.PropertyChanged += OnSignInStateChanged;
            // The services may have begun, or ended, a sign-in before the panel was made.
            OnSignInStateChanged(m_signInManager, new PropertyChangedEventArgs("SignInStatus"));
        }

        private void OnSignIn(object sender, RoutedEventArgs e)
        {
            m_signInManager.SignInA360();
        }

        private void OnSignInStateChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other properties leave the panel as it is.
            if (e.PropertyName != "SignInStatus")
            {
                return;
            }

            // PropertyChanged may come off the UI thread. Invoke runs the update on it and holds
            // the raiser until it is done.
            Dispatcher.Invoke(() =>
            {
                SMKSignInStatus status = m_signInManager.SignInStatus;
                // The button is disabled only while a sign-in is under way, so a second one cannot
                // be started.
                bool signingIn = status == SMKSignInStatus.ProcessingSignIn || status == SMKSignInStatus.Reconnecting;
                btnSignIn.IsEnabled = !signingIn;
                switch (status)
                {
                    case SMKSignInStatus.ProcessingSignIn:
                    case SMKSignInStatus.Reconnecting:
                        txtStatus.Text = SharedResources.SigningInCaption;
                        break;
                    case SMKSignInStatus.A360Unentitled:
                        txtStatus.Text = SharedResources.A360EntitlementGuidance;
                        break;
                    case SMKSignInStatus.ServiceUnavailable:
                        txtStatus.Text = SharedResources.CannotSignInSmartMonkeyError;
                        break;
                    // Every other status shows the sign-in guidance.
                    default:
                        txtStatus.Text = SharedResources.SignInGuidance;
                        break;
                }
            });
        }
    }
}
