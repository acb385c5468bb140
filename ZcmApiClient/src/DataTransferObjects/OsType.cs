/*
 * Operating system of a site; Windows is 0 and Linux is 1.
 */
namespace ZcmApiClient.DataTransferObjects;

public enum OsType
{
    Windows,
    Linux
}
