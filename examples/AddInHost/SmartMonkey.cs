// The chat panel's (017) part of the example: starts the hub service's replacement (stubs/HubService) where the
// .config's A360HubRegistry points, holding only the host user's personal hub and the user's session token,
// signs the host's cloud session in (the user of the .config's SignInUser.* settings), and prints each change of
// the panel's sign-in status.
using System;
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
            hubs.AddUser(new User { AccountId = ConfigurationManager.AppSettings["SignInUser.Id"] }, ConfigurationManager.AppSettings["SignInToken"], ConfigurationManager.AppSettings["SignInTokenSecret"]);
            ManageWebServiceUI.GetInstance().Login();

            s_signIn = ServiceFactory.CreateSignInManager();
            s_signIn.PropertyChanged += (sender, e) => Console.WriteLine("Chat panel sign-in: " + s_signIn.SignInStatus);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => hubs.Dispose();
        }

        private static ISignInManager s_signIn;

        /// <summary>Before the add-ins shut down: lets a sign-in the panel started reach its end (at most 10 s).</summary>
        public static void Settle()
        {
            SpinWait.SpinUntil(() => s_signIn.SignInStatus != SMKSignInStatus.ProcessingSignIn, 10000);
        }
    }
}
