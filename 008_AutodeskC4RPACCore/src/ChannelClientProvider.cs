/*
 * Resolves a channel client from the execution context's Unity container, picking a registration
 * named by region unless the container's "IsFedrampEnvironment" flag is true.
 */
using Autodesk.Dorvanex;
using Autodesk.C4R.Client;
using Unity;

namespace Autodesk.C4R.PAC.Core
{
    public class ChannelClientProvider : IChannelClientProvider
    {
        private readonly IExecutionContext _context;

        public ChannelClientProvider(IExecutionContext context)
        {
            _context = context;
        }

        public IChannelClient GetChannelClient(string region = "US")
        {
          var isFedrampEnvironment = _context.Container.Resolve<bool>("IsFedrampEnvironment");
          // When the flag is true, region is ignored and the unnamed registration is used;
          // otherwise region, such as the default "US", is the registration name.
          return isFedrampEnvironment ? _context.Container.Resolve<IChannelClient>() : _context.Container.Resolve<IChannelClient>(region);
        }
    }


  public interface IChannelClientProvider
  {
    IChannelClient GetChannelClient(string region = "US");
  }
}
