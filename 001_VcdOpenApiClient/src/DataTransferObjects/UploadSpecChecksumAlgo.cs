using System.Runtime.Serialization;

namespace VcdOpenApiClient.DataTransferObjects
{
    /// <summary>
    /// Checksum algorithms for an upload spec; EnumMember sets the lowercase wire names.
    /// </summary>
    public enum UploadSpecChecksumAlgo
    {
        [EnumMember(Value = "sha1")]
        Sha1,

        [EnumMember(Value = "sha256")]
        Sha256
    }
}
