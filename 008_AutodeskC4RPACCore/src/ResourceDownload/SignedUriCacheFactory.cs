/*
 * Hands every new SignedUriCache the same logger and model service client provider, both checked
 * with IsNotNull once when the factory is built. Each CreateSignedUriCache call makes an
 * independent cache with its own entries, lock and 30-second refresh window. That cache is seeded
 * with the given resources and access token.
 */
using Autodesk.Dorvanex.Diagnostics;
using Autodesk.C4R.PAC.Core.ResourceDownload;
using Autodesk.Extensions;
using Autodesk.Revit.RS.Common.ClientServer.DataContract;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using System.Collections.Generic;

namespace Autodesk.C4R.PAC.Core.ResourceDownload
{
    public class SignedUriCacheFactory : ISignedUriCacheFactory
    {
        private readonly ILog _logger;
        private readonly IModelServiceClientProvider _clientProvider;

        public SignedUriCacheFactory(ILog logger, IModelServiceClientProvider clientProvider)
        {
            logger.IsNotNull(nameof(logger));
            clientProvider.IsNotNull(nameof(clientProvider));

            _logger = logger;
            _clientProvider = clientProvider;
        }

        public ISignedUriCache CreateSignedUriCache(List<ModelDataResourceInfo> resources, ModelDataAccessToken accessToken) => new SignedUriCache(resources, accessToken, _logger, _clientProvider);
    }
}
