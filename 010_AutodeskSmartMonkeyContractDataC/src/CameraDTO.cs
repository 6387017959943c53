/*
 * Defines a serializable camera description and the point, vector and enum types it is built from.
 * Every field carries DataMember, so DataContractSerializer writes all of them under the shared
 * contract namespace. The Has flags are plain values: no code here checks them or clears the
 * fields that follow them, so a reader must test them itself.
 */
namespace Autodesk.SmartMonkey.Contract.DataContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Deserialization does not run constructors, so any field missing from the payload keeps its
    /// zero, false or first-enum-member default.
    /// </summary>
    [DataContract(Namespace = PlatformStrings.ContractNamespace)]
    public class CameraDTO
    {
        [DataMember]
        public double CameraUnitsToMetersScaleFactor;

        [DataMember]
        public Vector3D WorldUpDirection;

        [DataMember]
        public Vector3D WorldFrontDirection;

        [DataMember]
        public Vector3D WorldRightDirection;

        [DataMember]
        public Point3D Position;

        [DataMember]
        public Vector3D ViewDirection;

        [DataMember]
        public Vector3D UpDirection;

        [DataMember]
        public ProjectionType Projection;

        [DataMember]
        public double VerticalExtent;

        [DataMember]
        public double HorizontalExtent;

        [DataMember]
        public double TargetDistance;

        [DataMember]
        public bool HasNearFar;

        [DataMember]
        public double NearDistance;

        [DataMember]
        public DistanceType NearDistanceType;

        /// <summary>
        /// Like its neighbours this field has a DataMember, so it is sent with the near distance.
        /// </summary>
        [DataMember]
        public double FarDistance;

        [DataMember]
        public DistanceType FarDistanceType;

        [DataMember]
        public bool HasAsymmetricFrustum;

        [DataMember]
        public double UpOffset;

        [DataMember]
        public double RightOffset;

        [DataMember]
        public bool HasImageFitting;

        [DataMember]
        public ImageFitType ImageFit;

        [DataMember]
        public double HorizonalScale;

        [DataMember]
        public bool HasPhysical;

        [DataMember]
        public double ApertureDiameter;

        [DataMember]
        public double ShutterSpeed;
    }

    /// <summary>
    /// Point3D and Vector3D hold the same three doubles but serialize under their own contract
    /// names.
    /// </summary>
    [DataContract(Namespace = PlatformStrings.ContractNamespace)]
    public struct Point3D
    {
        [DataMember]
        public double x, y, z;
    }

    [DataContract(Namespace = PlatformStrings.ContractNamespace)]
    public struct Vector3D
    {
        [DataMember]
        public double x, y, z;
    }

    /// <summary>
    /// These enums have no DataContract attribute, so their members are written by name, and
    /// renaming a member changes the value on the wire.
    /// </summary>
    public enum ProjectionType
    {
        ePERSPECTIVE,
        eORTHOGRAPHIC
    };

    public enum DistanceType
    {
        eAUTO,
        eFIXED,
        eCONSTRAINED
    };

    public enum ImageFitType
    {
        eMASK,
        eFILL,
        eVERTICAL,
        eHORIZONTAL,
        eOVERSCAN
    };
}
