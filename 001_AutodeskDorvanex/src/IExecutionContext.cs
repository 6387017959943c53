using Autodesk.Dorvanex.Diagnostics;
using Unity;

namespace Autodesk.Dorvanex
{
    /// <summary>
    ///     A scope of work: its own container (a child of its parent's), its logger and its log items.
    /// </summary>
    public interface IExecutionContext
    {
        IUnityContainer Container { get; }

        /// <summary>
        ///     The context itself, for callers that reach it as <c>Context.Current</c>.
        /// </summary>
        IExecutionContext Current { get; }

        IExecutionContext CreateChildContext();

        ILog GetLogger();

        LogItem GetNewLogItem();
    }
}
