/*
 * Plain class without a DataContract attribute that pairs an id and a barcode string with a list
 * of ParameterDTO entries.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    public class BarcodeDTO
    {
        public String Id { get; set; }
        public String Barcode { get; set; }
        public IEnumerable<ParameterDTO> Parameters { get; set; }
    }
}
