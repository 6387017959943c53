using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// A Simple ApplicationSettings Strategy
    /// </summary>
    internal class SimpleStrategy : AbstractStrategy
    {
        private IExecutionContext context = Autodesk.Dorvanex.ApplicationServices.Context.CreateChildContext();

        internal SimpleStrategy() : base()
        {
        }

        /// <summary>
        /// Only logs. Any real work is left to the base class handlers.
        /// </summary>
        public override void Execute()
        {
            this.context.GetLogger().Debug("SimpleStrategy: Execute");
        }

        /// <summary>
        /// Logs each activity and then defers to the base handling.
        /// </summary>
        public override void OnNext(ActivityInfo value)
        {
            this.context.GetLogger().Debug("SimpleStrategy: OnNext");
            base.OnNext(value);
        }

        /// <summary>
        /// Notifies the Strategy that there will be no more data delivered.
        /// </summary>
        public override void OnCompleted()
        {
            this.context.GetLogger().Debug("SimpleStrategy: OnCompleted");
            base.OnCompleted();
        }


    }
}
