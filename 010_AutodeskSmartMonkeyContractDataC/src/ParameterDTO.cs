/*
 * Name, type and value of one parameter, all strings, as listed in BarcodeDTO.Parameters.
 */
namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    public class ParameterDTO
    {
        public string ParamName { get; set; }
        public string ParamType { get; set; }
        public string ParamValue { get; set; }
    }
}
