/*
 * Immutable description of a service extension to install. It is matched against installed
 * AdminServiceRecord entries by name and namespace, and it converts implicitly into a Service
 * document for registration.
 */
using System;

namespace VcdOpenApiClient.DataTransferObjects.VcdExtension
{
    public class VcdAmqpExtensionSettings : IEquatable<AdminServiceRecord>
    {
        public VcdAmqpExtensionSettings(string name, string extensionNamespace, string routingKey, string exchange,
            string urlPattern)
        {
            Name = name;
            Namespace = extensionNamespace;
            RoutingKey = routingKey;
            Exchange = exchange;
            UrlPattern = urlPattern;
        }

        public string Name { get; }
        public string Namespace { get; }
        public string RoutingKey { get; }
        public string Exchange { get; }
        public string UrlPattern { get; }


        /// <summary>
        /// Identity is Name plus Namespace only, compared case-sensitively. An installed record
        /// with a different routing key, exchange or URL pattern still matches. The record passed
        /// in must not be null.
        /// </summary>
        public bool Equals(AdminServiceRecord installedExtension)
        {
            var sameName = installedExtension.Name == Name;
            var sameNamespace = installedExtension.Namespace == Namespace;
            return sameName && sameNamespace;
        }

        /// <summary>
        /// Always yields an enabled Service with exactly one ApiFilters entry that wraps
        /// UrlPattern. Xmlns and Vmext stay unset. For example, UrlPattern "/api/x" gives one
        /// filter with UrlPattern "/api/x".
        /// </summary>
        public static implicit operator Service(VcdAmqpExtensionSettings extensionSettings) =>
            new Service
            {
                Name = extensionSettings.Name,
                Namespace = extensionSettings.Namespace,
                RoutingKey = extensionSettings.RoutingKey,
                Exchange = extensionSettings.Exchange,
                Enabled = true,
                ApiFilters = new[]
                {
                    new ApiFilters
                    {
                        ApiFilter = new ApiFilter
                        {
                            UrlPattern = extensionSettings.UrlPattern
                        }
                    }
                }
            };

        /// <summary>
        /// returns a string representation of the entity.
        /// </summary>
        /// <returns>a string representation of the object.</returns>
        public override string ToString()
        {
            // For example: "Name: ext, Namespace: ns, RoutingKey: rk, Exchange: ex, UrlPattern:
            // /api/x".
            return
                $"Name: {Name}, " +
                $"Namespace: {Namespace}, " +
                $"RoutingKey: {RoutingKey}, " +
                $"Exchange: {Exchange}, " +
                $"UrlPattern: {UrlPattern}";
        }
    }
}
