using Autodesk.SmartMonkey.Contract.DataContracts;
using Autodesk.SmartMonkey.DBAPI;
using Autodesk.SmartMonkey.Resources;
using Autodesk.SmartMonkey.Utility;
using System.Windows.Threading;
using System;

namespace Autodesk.SmartMonkey.DB
{
    [Serializable]
    public class TimelineDataCache : RepositoryBase<UDADataBindingDecorator, UserActivityDTO>
    {
    }

    [Serializable]
    public class TimelineFilterDataCache : RepositoryBase<TimelineFilterDecorator, ActivityFilterResponseDTO>
    {
    }
}
