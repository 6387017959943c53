/*
 * Specialises the generic gateway client provider for the Forge DM client and its three-legged
 * options. It registers ForgeDmClientFactory as the OAuth2 client factory. The two-argument
 * constructor gives each client a fresh ServiceCollection; the other accepts a factory, for
 * example from tests.
 */
using System;
using Autodesk.Gateway.Client;
using Autodesk.Gateway.Client.Forge;
using Microsoft.Extensions.DependencyInjection;


namespace Autodesk.C4R.PAC.Core.GatewayClient
{
    public class ForgeDmClientProvider : 
        GatewayClientProvider<IForgeDmClient, ForgeDmThreeLeggedOptions>
    {
        public ForgeDmClientProvider(ICloudConfigClient configClient, IPacAuth pacAuth) 
            : base(configClient, pacAuth, () => new ServiceCollection())
        {
        }

        public ForgeDmClientProvider(ICloudConfigClient configClient, IPacAuth pacAuth, Func<IServiceCollection> serviceCollectionFactory) 
            : base(configClient, pacAuth, serviceCollectionFactory)
        {
        }

        protected override void AddClientToServiceCollection(IServiceCollection sc)
        {
            sc.AddOAuth2ClientFactory<IForgeDmClient, ForgeDmClientFactory>();
        }
    }
}
