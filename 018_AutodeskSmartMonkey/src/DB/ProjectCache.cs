using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Resources;
using Autodesk.SmartMonkey.Utility;
using System.Windows.Threading;
using System;
using System.Linq;
using Autodesk.SmartMonkey.Events;


namespace Autodesk.SmartMonkey.DB
{
        [Serializable]
        public class ProjectCache : RepositoryBase<ProjectDataBindingDecorator, ProjectDTO>
        {
            [NonSerialized]
            string m_activeCentralModelId =string.Empty;

            [NonSerialized]
            ProjectDataBindingDecorator m_activeProject;

            [NonSerialized]
            Guid? m_activeProjectId=null;

            [NonSerialized]
            string m_activeCentralModelName= string.Empty;

            [NonSerialized]
            string m_activeA360ProjectId = string.Empty;

            public ProjectCache()
            {
            }

            public string ActiveCentralModelId
            {
                get { return m_activeCentralModelId; }
                set 
                {
                    if (value != m_activeCentralModelId)
                    {
                        m_activeCentralModelId = value;
                        // in case you don't set name to null when id is set to null.
                        if (string.IsNullOrEmpty(value))
                        {

                            m_activeCentralModelName = null;
                        }
                        EventBase<ActiveModelChangedEvent, ActiveModelChangedEventArgs>.Instance.Publish(new ActiveModelChangedEventArgs() { ActiveCentralModelId = m_activeCentralModelId });
                    }
                }
            }

            public string ActiveCentralModelName
            {
                get { return m_activeCentralModelName; }
                set 
                { 
                    if(value != m_activeCentralModelName)
                    {
                        m_activeCentralModelName = value;
                        if (!string.IsNullOrEmpty(m_activeA360ProjectId) && !string.IsNullOrEmpty(m_activeCentralModelId))
                        {
                            EventBase<ActiveModelChangedEvent, ActiveModelChangedEventArgs>.Instance.Publish(new ActiveModelChangedEventArgs() { ActiveCentralModelId = m_activeCentralModelId });
                        }                       
                        
                    }
                }
            }

            public Guid? ActiveProjectId
            {
                get { return m_activeProjectId; }
                set 
                {
                    if (value != m_activeProjectId)
                    {
                        m_activeProjectId = value;
                    }
                }
            }
           

           public string ActiveA360ProjectId
            {
                get
                {
                    return m_activeA360ProjectId;
                }
                set
                {
                    if (value != m_activeA360ProjectId)
                    {
                        m_activeA360ProjectId = value;
                        // just to update the Active project
                        if (value != null)
                        { 
                         this.m_activeProject = this.Items.FirstOrDefault(x => IsProjectIdMatched(x.ProjectId,value));
                        }
                        else
                        {
                            this.m_activeProject = null;
                        }

                        EventBase<ActiveProjectChangedEvent, ActiveProjectChangedEventArgs>.Instance.Publish(new ActiveProjectChangedEventArgs() { ProjectId = this.m_activeA360ProjectId });

                    }
                }
            }


           /// <summary>
           /// Get the active project from cache, should not set value from out side.
           /// </summary>
           public ProjectDataBindingDecorator ActiveProject
           {
               get { return this.m_activeProject; }
           }


           private bool IsProjectIdMatched (string compositeId, string projectId)
           {
               string[] ids = compositeId.Split('/');

               if (ids.Count() == 2 && ids[1] == projectId)
                   return true;
               else return false;
           }

        }
    }
