// The chat panel's (017) part of the example: starts the hub service's replacement (stubs/HubService) where the
// .config's A360HubRegistry points, holding only the host user's personal hub, signs the host's cloud session in
// (the user of the .config's SignInUser.* settings), and prints each change of the panel's sign-in status.
using System;
using System.ComponentModel;
using System.Configuration;
using System.Threading;
using Autodesk.Dorvanex.A360Client.DTO;
using Autodesk.SmartMonkey.API;
using Autodesk.SmartMonkey.Service.Interface;
using Autodesk.SmartMonkey.SingleSignOn;

namespace AddInHost
{
    internal static class SmartMonkey
    {
        public static void Start()
        {
            var hubs = new HubService.HubServer(new Uri(ConfigurationManager.AppSettings["A360HubRegistry"]).Port);
            hubs.Consumers[ConfigurationManager.AppSettings["SignInConsumerKey"]] = ConfigurationManager.AppSettings["SignInConsumerSecret"];
            hubs.AddHub("Personal", HubEdition.Personal, ConfigurationManager.AppSettings["SignInUser.Id"]);
            ManageWebServiceUI.GetInstance().Login();

            ISignInManager signIn = ServiceFactory.CreateSignInManager();
            bool changed = false;
            signIn.PropertyChanged += (sender, e) =>
            {
                changed = true;
                Console.WriteLine("Chat panel sign-in: " + signIn.SignInStatus);
            };
            s_signIn = signIn;
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                // The sign-out's status is set on the panel's queue after OnShutdown returns.
                if (changed) SpinWait.SpinUntil(() => signIn.SignInStatus == SMKSignInStatus.SignedOut, 2000);
                hubs.Dispose();
            };
        }

        private static ISignInManager s_signIn;

        /// <summary>Before the add-ins shut down: lets a sign-in the panel started reach its end (at most 10 s).</summary>
        public static void Settle()
        {
            SpinWait.SpinUntil(() => s_signIn.SignInStatus != SMKSignInStatus.ProcessingSignIn, 10000);
        }
    }
}
