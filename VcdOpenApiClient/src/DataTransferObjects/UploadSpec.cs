/*
 * Upload request body that announces a plugin file's name, size and optional checksum before its
 * bytes are sent.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VcdOpenApiClient.DataTransferObjects;

/// <summary>
/// StringEnumConverter writes the EnumMember values, so Sha256 is written as sha256.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum UploadSpecChecksumAlgo
{
    [EnumMember(Value = "sha1")]
    Sha1,

    [EnumMember(Value = "sha256")]
    Sha256,

    [EnumMember(Value = "sha512")]
    Sha512
}

public class UploadSpec
{
   [JsonProperty("fileName", Required = Required.Always)]
   public string? FileName { get; set; }

   [JsonProperty("size", Required = Required.Always)]
   public long Size { get; set; }

   [JsonProperty("checksum", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
   public string? Checksum { get; set; }

   /// <summary>
   /// Defaults to Sha1, so the algorithm is written as "sha1" even when Checksum is null and left
   /// out.
   /// </summary>
   [JsonProperty("checksumAlgo", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
   [JsonConverter(typeof(StringEnumConverter))]
   public UploadSpecChecksumAlgo? ChecksumAlgo { get; set; } = UploadSpecChecksumAlgo.Sha1;
}
