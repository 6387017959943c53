/*
 * Specialises the generic gateway client provider for the notification client and its three-legged
 * options. It registers the OAuth2 notification client and gives each client a fresh
 * ServiceCollection.
 */
using Autodesk.Gateway.Client;
using Autodesk.Gateway.Client.Notification;
using Microsoft.Extensions.DependencyInjection;

namespace Autodesk.C4R.PAC.Core.GatewayClient
{
    public class NotificationClientProvider :
        GatewayClientProvider<INotificationClient, NotificationThreeLeggedOptions>
    {
        public NotificationClientProvider(ICloudConfigClient configClient, IPacAuth pacAuth) 
            : base(configClient, pacAuth, () => new ServiceCollection())
        {
        }

        protected override void AddClientToServiceCollection(IServiceCollection sc)
        {
            sc.AddOAuth2Notification();
        }
    }
}
