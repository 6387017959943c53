/*
 * Starts the collaborate browser add-in from its CollaborateBrowser.addin manifest and checks the
 * page's ScriptHelper calls against a local ModelServiceHost on the VersioningServicePort from
 * App.config. Each test instance seeds its own server with project Tower, holding Core (users ann
 * and bob) and Shell. Core gets five history versions: even ones by bob, odd ones by ann. The
 * constructor signs in as ann, whom the server knows as authorized. The page answers with JSON
 * strings that the tests parse. Publish results come back through a status poll rather than as
 * return values, and Dispose stops the server.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Http;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Collaborate;
using Autodesk.Revit.SSONET;
using Autodesk.RevitServer.Management.Client.ObjectModel;
using Autodesk.RevitServer.Versioning.Client;
using Autodesk.RevitServer.Versioning.Client.ObjectModel;
using ModelServices;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Autodesk.Revit.UI.CollaborateBrowser.Tests
{
    /// <summary>The add-in started from its manifest in the host stand-in, and its page's calls to ScriptHelper
    /// against the model services' stand-in on the port of the App.config, signed in as ann.</summary>
    public class CollaborateBrowserTests : IDisposable
    {
        private static readonly RevitCommandId Command = RevitCommandId.LookupCommandId("ID_COLLABORATE_BROWSER");
        /// <summary>
        /// Every instance binds a new server to the same fixed port, which is why parallel runs are
        /// disabled and why Dispose must free it.
        /// </summary>
        private readonly ModelServiceHost _server = new ModelServiceHost(int.Parse(ConfigurationManager.AppSettings["VersioningServicePort"]));
        private readonly ScriptHelper _page = ScriptHelper.GetInstance();
        private readonly string _project = Guid.NewGuid().ToString();
        private readonly Model _core = new Model { Id = Guid.NewGuid(), Name = "Core", Users = new[] { "ann", "bob" } };
        private readonly Model _shell = new Model { Id = Guid.NewGuid(), Name = "Shell" };

        public CollaborateBrowserTests()
        {
            // The factory's retry setting is static, so this fresh RetryOptions applies to every
            // client made after it, including in later tests.
            VersioningClientFactory.DefaultRetryOptions = new RetryOptions();
            AdWebServicesBaseUI.GetInstance().UserName = "ann";
            AdWebServicesBaseUI.GetInstance().Login();
            _server.Users["ann"] = new User { Id = "ann", IsAuthorized = true };
            var project = new Project { Id = new Guid(_project), Name = "Tower", Version = ProjectVersion.V7 };
            _server.Projects.Add(project);
            _server.Models[project.Id] = new[] { _core, _shell }.ToList();
            // v % 2 == 0 picks bob, so versions 2 and 4 are bob's and 1, 3 and 5 are ann's.
            _server.Versions[_core.Id] = Enumerable.Range(1, 5)
                .Select(v => new ModelHistoryItem { Version = v, User = v % 2 == 0 ? "bob" : "ann", Time = DateTime.UtcNow }).ToList();
        }

        /// <summary>As the host does: creates the application class the manifest names and starts it.</summary>
        private static IExternalApplication Start(Application app)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            XElement manifest = XDocument.Load(Path.Combine(folder, "CollaborateBrowser.addin")).Root.Element("AddIn");
            Type type = Assembly.LoadFrom(Path.Combine(folder, (string)manifest.Element("Assembly"))).GetType((string)manifest.Element("FullClassName"), true);
            // The true argument lets Activator use a non-public constructor.
            var addIn = (IExternalApplication)Activator.CreateInstance(type, true);
            Assert.Equal(Result.Succeeded, addIn.OnStartup(new UIControlledApplication(app)));
            return addIn;
        }

        private static bool CanExecuteWith(UIApplication ui, string document)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            // Each call writes a new temporary file whose second line is the case being tested,
            // opens it as the active document, then asks the host whether the command can run.
            File.WriteAllLines(path, new[] { "FloorPlan|Level 1", document });
            ui.OpenAndActivateDocument(path);
            return ui.RaiseCanExecute(Command);
        }

        private string Poll(Guid model)
        {
            // Up to 200 reads, 25 ms apart, about 5 s in all. The sleep sits in the iterator, so
            // it runs only after a null status. An exception from the read is not caught here,
            // which is how failed publishes reach the tests' Assert.Throws.
            for (int i = 0; i < 200; i++, Thread.Sleep(25))
            {
                string status = _page.getPublishModelStatus(model.ToString());
                if (status != null) return status;
            }
            return null;
        }

        [Fact]
        public void StartupBindsTheCommand_AvailableWithNoDocumentOrWithACloudModel()
        {
            var app = new Application();
            var ui = new UIApplication(app);
            Start(app);
            // With no document open, the command is available.
            Assert.True(ui.RaiseCanExecute(Command));
            Assert.False(CanExecuteWith(ui, "Central|//server/Tower.rvt"));
            Assert.False(CanExecuteWith(ui, ""));
            Assert.True(CanExecuteWith(ui, "Central|cloud://Tower/Core.rvt"));
        }

        [Fact]
        public void ThePageListsReadsRenamesRelinquishesAndDeletesModels()
        {
            // Free has no users, so the page gives its Users as JSON null rather than an empty
            // array.
            _server.Models[new Guid(_project)].Add(new Model { Id = Guid.NewGuid(), Name = "Free" });
            Assert.True(_page.checkAccess());
            Assert.Equal("Tower", (string)JArray.Parse(_page.getProjects()).Single()["Name"]);
            var models = JArray.Parse(_page.getProjectModelData(_project));
            Assert.Equal(new[] { "Core", "Shell", "Free" }, models.Select(m => (string)m["Name"]));
            // Core was seeded with ann and bob, yet the page lists only bob, leaving out the
            // signed-in ann.
            Assert.Equal(new[] { "bob" }, models[0]["Users"].Select(u => (string)u));
            Assert.Equal(JTokenType.Null, models[2]["Users"].Type);

            string core = _core.Id.ToString();
            Assert.Equal(new[] { "bob" }, JObject.Parse(_page.getModel(_project, core))["Users"].Select(u => (string)u));
            Assert.Equal("Core 2", (string)JObject.Parse(_page.renameModel(_project, core, "Core 2"))["Name"]);
            Assert.Equal(new[] { "ann" }, JObject.Parse(_page.relinquishElements(_project, core, ""))["Users"].Select(u => (string)u));
            // After the delete, the list keeps the remaining models in their order, with Core
            // under its new name.
            _page.deleteModel(_project, _shell.Id.ToString());
            Assert.Equal(new[] { "Core 2", "Free" }, JArray.Parse(_page.getProjectModelData(_project)).Select(m => (string)m["Name"]));
        }

        [Fact]
        public void ThePageReadsRestoresPublishesVersionsAndAsksTheirPublishInfo_AndFailuresComeBackThroughThePoll()
        {
            string core = _core.Id.ToString();
            // UserAscending puts ann's 1, 3, 5 before bob's 2, 4. The arguments 1 and 2 then skip
            // one entry and take two, giving 3 and 5.
            var page = JObject.Parse(_page.getModelVersions(_project, core, (int)ModelHistoryOrder.UserAscending, 1, 2));
            Assert.Equal(new[] { 3, 5 }, page["Result"].Select(v => (int)v["Version"]));
            // Restoring to 4 removes versions 4 and 5. Order 0 lists the remaining 3, 2, 1 newest
            // first.
            _page.restoreToModelVersion(_project, core, 4);
            Assert.Equal(new[] { 3, 2, 1 }, JObject.Parse(_page.getModelVersions(_project, core, 0, 0, 10))["Result"].Select(v => (int)v["Version"]));

            // Clears any status left by an earlier publish, so the poll reads only this test's
            // result.
            _page.clearPublishedModelStatus();
            _page.publishModelLatestVersion(_project, core);
            // After the restore the latest version is 3, so that is the one published.
            Assert.Equal(3, (int)JObject.Parse(Poll(_core.Id))["Version"]);
            // Reading the status consumes it. The poll took it, so the next read is null.
            Assert.Null(_page.getPublishModelStatus(core));
            Assert.Equal(3, (int)JArray.Parse(_page.getAllModelsPublishInfo(_project)).Single()["Value"]["Version"]);
            // Asking for version 3's publish info answers through the same status poll, not
            // through the call's return.
            _page.getModelVersionPublishInfo(_project, core, 3);
            Assert.Equal(3, (int)JObject.Parse(Poll(_core.Id))["Version"]);
            _page.getModelVersionPublishInfo(_project, core, 2);
            // Version 2 was never published, so the server's 404 surfaces as an exception thrown
            // by the status read inside Poll.
            Assert.Equal(System.Net.HttpStatusCode.NotFound, Assert.Throws<HttpRequestStatusException>(() => Poll(_core.Id)).StatusCode);

            // Shell has no version history, so publishing its latest version fails with a 404 in
            // the same way.
            _page.publishModelLatestVersion(_project, _shell.Id.ToString());
            Assert.Equal(System.Net.HttpStatusCode.NotFound, Assert.Throws<HttpRequestStatusException>(() => Poll(_shell.Id)).StatusCode);
        }

        [Fact]
        public void TheProjectLinksRedirectCarriesTheSignInsSignatureOfIt()
        {
            // As the project link builds its redirect (the browser launch itself is the OS's).
            var builder = new UriStringBuilder("http://127.0.0.1/oauth/OAuthRedirect");
            builder.QueryComponents.Add("oauth_redirect_url", "http%253a%252f%252f127.0.0.1%252fhub");
            // The unsigned URL is taken before the query is changed, so the expected signature is
            // computed over the same string the add-in signed.
            string unsigned = builder.ToUri().ToString();
            // addOAuthQueryParams is static, so Invoke gets null for the instance. It adds the
            // consumer key and signature to the builder's query.
            typeof(ScriptHelper).Assembly.GetType("Autodesk.Revit.UI.CollaborateBrowser.Services.ServiceHelper")
                .GetMethod("addOAuthQueryParams").Invoke(null, new object[] { builder });

            Assert.Equal("ann", builder.QueryComponents["oauth_consumer_key"]);
            // The signature the add-in put in the query must match the one ManageSSO produces for
            // the unsigned URL.
            Assert.Contains("oauth_signature=\"" + builder.QueryComponents["oauth_signature"] + "\"", ManageSSO.getSignedUrl(unsigned, 0));
        }

        [Fact]
        public void ShutdownUnregistersTheLogoutObserverTheCommandRegisters()
        {
            var app = new Application();
            IExternalApplication addIn = Start(app);
            // LogoutObserver is reached by its assembly-qualified name and its static GetInstance,
            // then registered the same way the command registers it.
            var observer = (IAdWebServicesObserver)Type.GetType("Autodesk.Revit.UI.CollaborateBrowser.Services.LogoutObserver, Autodesk.Revit.UI.CollaborateBrowser")
                .GetMethod("GetInstance").Invoke(null, null);
            AdWebServicesBase.GetInstance().AddObserver(observer); // as the command does

            // Left registered, the host would call its LoggedIn/LoggedOut (the page's handlers) after the window is gone.
            addIn.OnShutdown(new UIControlledApplication(app));
            // After OnShutdown the observer must be gone from the shared list.
            Assert.DoesNotContain(observer, AdWebServicesBase.GetInstance().Observers);
        }

        public void Dispose()
        {
            // Frees the fixed port for the next test's server.
            _server.Dispose();
        }
    }
}
