using Autodesk.Dorvanex;
using Autodesk.Dorvanex.Diagnostics;

namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// A Strategy type that no-ops -- does not process events.  Used when the firm has disabled all strategies.
    /// </summary>
    internal class NullStrategy : AbstractStrategy
    {
        /// <summary>
        /// Each instance gets its own child execution context.
        /// </summary>
        private IExecutionContext context = Autodesk.Dorvanex.ApplicationServices.Context.CreateChildContext();

        public NullStrategy() : base()
        {
        }

        /// <summary>
        /// Does nothing, so a disabled firm does no caching work.
        /// </summary>
        public override void Execute()
        {
            //nop
        }

        /// <summary>
        /// Only forwards to the base class, so the base bookkeeping still runs with no
        /// strategy-specific work.
        /// </summary>
        public override void OnNext(ActivityInfo value)
        {
            base.OnNext(value);
        }

        /// <summary>
        /// Notifies the Strategy that there will be no more data delivered.
        /// </summary>
        public override void OnCompleted()
        {
            base.OnCompleted();
        }


    }
}
