using System.Linq.Expressions;
using AutoMapper;
using Autodesk.SmartMonkey.Utility;

namespace Autodesk.SmartMonkey.Service.Util
{
    public static class MapperConfig
    {
        /// <summary>
        /// An invalid mapping configuration is only logged as a warning; startup continues and the
        /// fault shows later at map time.
        /// </summary>
        public static void Initialize()
        {
            try
            {
                // AutoMapper 8's static mapper needs its configuration made once first; the panel has no maps.
                Mapper.Reset();
                Mapper.Initialize(configuration => { });
                Mapper.AssertConfigurationIsValid();
            }
            catch (AutoMapperConfigurationException ex)
            {
                LogUtilities.LogWarn(typeof(MapperConfig), ex.Message, ex);
            }
        }
    }
}
