/*
 * Defines two recent-chat entries built on RecentChatDataBinding, which receives the chat time.
 * One is for a chat with a user and carries that user with a collection of projects passed in; the
 * other is for a project chat. Each exposes its target's id through TargetId, which is read from
 * the wrapped user or project on every access. Both keep their constructor inputs unchanged, since
 * they offer only getters.
 */
using Autodesk.SmartMonkey.Contract;
using System;
using System.Collections.ObjectModel;

namespace Autodesk.SmartMonkey.DBAPI
{
    [System.Serializable]
    public class RecentChatUserDataBindingDecorator : RecentChatDataBinding
    {
        private UserDataBindingDecorator m_userInfo;
        private ObservableCollection<ProjectDataBindingDecorator> m_commonProjects;

        public UserDataBindingDecorator UserInfo
        {
            get { return m_userInfo; }
        }

        public ObservableCollection<ProjectDataBindingDecorator> CommonProjects
        {
            get { return m_commonProjects; }
        }

        public override string TargetId
        {
            // Throws NullReferenceException if the constructor received a null user.
            get { return m_userInfo.UserId; }
        }
        public RecentChatUserDataBindingDecorator(UserDataBindingDecorator user, DateTime time, ObservableCollection<ProjectDataBindingDecorator> projects)
            :base(time)
        {
            m_userInfo = user;
            m_commonProjects = projects;
        }
    }

    [System.Serializable]
    public class RecentChatProjectDataBindingDecorator : RecentChatDataBinding
    {
        private ProjectDataBindingDecorator m_project;

        public ProjectDataBindingDecorator Project
        {
            get { return m_project; }
        }

        public override string TargetId
        {
            get { return Project.ProjectId; }
        }

        public RecentChatProjectDataBindingDecorator(ProjectDataBindingDecorator project, DateTime time)
            :base(time)
        {
            m_project = project;
        }
    }
}
