/*
 * Declares a factory contract that yields either a parameterless generic strategy or an on-demand
 * strategy built from seven strings.
 */
namespace Autodesk.C4R.PAC.Core
{
    public interface IPacStrategyFactory
    {
        IPacStrategy CreateGenericStrategy();
        IPacStrategy CreateOndemandStrategy(string projectGuid, string modelGuid, string majorVersion, string minorVersion, string episodeGuid, string clientModelGuid, string readOption);
    }
}
