using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.GalteTraPlugin;
using Autodesk.Revit.UI;
using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DB;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Service.Impl;
using Autodesk.SmartMonkey.Service.Interface;
using Autodesk.SmartMonkey.SingleSignOn;
using SmartMonkey.Common;
using Xunit;

namespace SmartMonkey.Services.Tests
{
    /// <summary>The chat panel's add-in (017) as the host stand-in loads it.</summary>
    public partial class ServicesTests
    {
        [Fact]
        public void TheAddInStartsThePanelWhenTheHostHasStartedAndHandsTheActivatedCloudModelAndItsSynchronisationToTheProjectService()
        {
            var host = new Application();
            var startup = new UIControlledApplication(host);
            var addIn = new GalteTraApplication();
            ManageWebServiceUI.GetInstance().Login();

            // The user's disk cache, which the sign-in loads just after its status (replacing the project cache).
            string me = RestfulAPI.UpdateSmartMonkeyUser(new UserDTO { AutodeskID = "ann-adsk" }).UserId.ToString();
            MonkeyDataCache.Serialize(me);
            var unloaded = MonkeyDataCache.MonkeyDataCacheInstance;

            Assert.Equal(Result.Succeeded, addIn.OnStartup(startup));
            host.RaiseApplicationInitialized();

            // The host's cloud session signs the panel in and loads the disk cache. (Mono has no PresentationFramework:
            // the pane's page, and so the pane, is not created.)
            Until(() => _signIn.SignInStatus == SMKSignInStatus.SignedIn && MonkeyDataCache.MonkeyDataCacheInstance != unloaded);
            string file = Path.Combine(Path.GetTempPath(), "Core.txt");
            File.WriteAllLines(file, new[] { "FloorPlan|Level 1", "Central|cloud://Tower/Core.rvt|" + _servers.CatalogProject + ";" + _servers.Model });
            Document doc = new UIApplication(host).OpenAndActivateDocument(file).Document;

            Until(() => MonkeyDataCacheManager.GetProjectCache(me).ActiveCentralModelId == _servers.Model.ToString());
            var cache = MonkeyDataCacheManager.GetProjectCache(me);
            Assert.Equal("Core.rvt", cache.ActiveCentralModelName);
            Assert.Equal("p-Tower", cache.ActiveA360ProjectId);
            doc.SynchronizeWithCentral("roof added");
            Until(() => RestfulAPI.GetActivities(new Activities_Get_Request { ParticipantIds = new List<string> { me } }).Activities
                .Any(a => a.Object.Id == _servers.Model.ToString() && a.Attachments.Any(x => x.Message == "roof added")));

            Assert.Equal(Result.Succeeded, addIn.OnShutdown(startup));
            Assert.Empty(ManageWebServiceUI.GetInstance().Observers);
        }
    }
}
