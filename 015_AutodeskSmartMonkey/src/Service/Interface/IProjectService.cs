/*
 * Contract for the project list: GetProjects returns an observable collection that bound views can
 * watch, and the other members carry refresh requests, Revit document changes and synchronizations
 * with central.
 */
using System.Collections.ObjectModel;
using Autodesk.SmartMonkey.DBAPI;
using SmartMonkey.Common;

namespace Autodesk.SmartMonkey.Service.Interface
{
    public interface IProjectService
    {
        ObservableCollection<ProjectDataBindingDecorator> GetProjects();
        void RefreshProjects();
        void OnRevitDocumentChanged(CentralFileInfo doc);
        void OnRevitDocumentSynchronizedWithCentral(
            CollaborationActionType actionType, 
            CollaborationFollowupActionType followupActionType,
            string comment);
        bool HasNonPersonalHubs();
    }
}
