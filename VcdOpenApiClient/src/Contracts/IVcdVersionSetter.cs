/*
 * Lets a component take the API version the server should be asked for.
 */
using System;

namespace VcdOpenApiClient.Contracts
{
    public interface IVcdVersionSetter
    {
        void SetApiVersion(Version apiVersion);
    }
}
