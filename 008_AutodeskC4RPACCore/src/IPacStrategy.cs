using System;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// PAC strategy responsible for fetching and keaping Revit Model elements up to date with Model\Dafaults service.
    /// </summary>
    public interface IPacStrategy : IObserver<ActivityInfo> , IDisposable
    {
        /// <summary>
        /// Executes strategy.
        /// </summary>
        void Execute();
        /// <summary>
        /// Pauses strategy.
        /// </summary>
        void Pause();
        /// <summary>
        /// Resumes strategy execution.
        /// </summary>
        void Resume();
    }
}
