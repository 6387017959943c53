/*
 * Two location contracts: LocationResponseData holds a status code and message with an IP address
 * and the country, region, city, zip code, coordinates and time zone given for it, while
 * LocationDTO holds a user's position from a client type as coordinates, elevation and address
 * parts, stamped with CreatedOn.
 */
using System;
using System.Runtime.Serialization;

namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    /// <summary>
    /// Declared without a contract namespace, so it takes the default one derived from the CLR
    /// namespace; the members keep their lower-case names in the serialized form.
    /// </summary>
    [DataContract]
    public class LocationResponseData
    {
        [DataMember]
        public string statusCode { get; set; }
        [DataMember]
        public string statusMessage { get; set; }
        [DataMember]
        public string ipAddress { get; set; }
        [DataMember]
        public string countryCode { get; set; }
        [DataMember]
        public string countryName { get; set; }
        [DataMember]
        public string regionName { get; set; }
        [DataMember]
        public string cityName { get; set; }
        [DataMember]
        public string zipCode { get; set; }
        /// <summary>
        /// Latitude and longitude are doubles, so a missing value reads as 0 rather than null.
        /// </summary>
        [DataMember]
        public double latitude { get; set; }
        [DataMember]
        public double longitude { get; set; }
        [DataMember]
        public string timeZone { get; set; }
    }

    [DataContract(Namespace = "http://www.smartmonkey.example/acrd2.0/smartmonkey/")]
    public class LocationDTO
    {
        [DataMember]
        public string UserId { get; set; }

        [DataMember]
        public string ClientType { get; set; }

        [DataMember]
        public double Longitude { get; set; }

        [DataMember]
        public double Latitude { get; set; }

        [DataMember]
        public double Elevation { get; set; }

        [DataMember]
        public string Country { get; set; }

        [DataMember]
        public string State { get; set; }

        [DataMember]
        public string City { get; set; }

        [DataMember]
        public string Street1 { get; set; }

        [DataMember]
        public string Street2 { get; set; }

        /// <summary>
        /// DateTime is a value type, so an unset CreatedOn is DateTime.MinValue and is still
        /// written.
        /// </summary>
        [DataMember]
        public DateTime CreatedOn { get; set; }

    }
}
