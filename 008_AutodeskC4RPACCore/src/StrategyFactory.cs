namespace Autodesk.C4R.PAC.Core
{
    /// <summary>
    /// Builds the same strategies as StrategyFactory. Both implement the factory interface, so
    /// either can be supplied.
    /// </summary>
    public class PacStrategyFactory : IPacStrategyFactory
    {
        /// <summary>
        /// Create an instance of the generic strategy.
        /// </summary>
        /// <returns></returns>
        public IPacStrategy CreateGenericStrategy()
        {
            return new GenericStrategy();
        }

        /// <summary>
        /// The arguments are passed on unchanged in the same order. No checks are made here.
        /// </summary>
        public IPacStrategy CreateOndemandStrategy(string projectGuid, string modelGuid, string majorVersion, string minorVersion, string episodeGuid, string clientModelGuid, string readOption)
        {
            return new OndemandStrategy(projectGuid, modelGuid, majorVersion, minorVersion, episodeGuid, clientModelGuid, readOption);
        }
    }
    
    /// <summary>
    /// Identical in behaviour to PacStrategyFactory. The generic strategy is always new, never
    /// shared.
    /// </summary>
    public class StrategyFactory : IPacStrategyFactory
    {
        /// <summary>
        /// Create an instance of the generic strategy.
        /// </summary>
        /// <returns></returns>
        public IPacStrategy CreateGenericStrategy()
        {
            return new GenericStrategy();
        }

        /// <summary>
        /// Creates an instance of a Strategy
        /// </summary>
        /// <returns></returns>
        public IPacStrategy CreateOndemandStrategy(string projectGuid, string modelGuid, string majorVersion, string minorVersion, string episodeGuid, string clientModelGuid, string readOption)
        {
            return new OndemandStrategy(projectGuid, modelGuid, majorVersion, minorVersion, episodeGuid, clientModelGuid, readOption);
        }
    }
}
