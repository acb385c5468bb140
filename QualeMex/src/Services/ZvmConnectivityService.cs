/*
 * Reports whether the recovery manager answers at a given host. The check runs on a thread-pool
 * task so the caller is not blocked. Any exception is logged and turned into false, so callers
 * only ever see true or false.
 */
using System;
using System.Net.Http;
using NLog;
using System.Threading.Tasks;
using ZvmApiClient.Contracts;
using ZvmApiClient.Implementation;

namespace QualeMex.Services
{
    internal class ZvmConnectivityService
    {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();
        private IZvmApiClient m_zvmApiClient = new ZvmApiClient.Implementation.ZvmApiClient();

        public Task<bool> CheckZvmConnectionAsync(string zvmUrl)
        {
            return Task.Run(() => CheckZvmConnection(zvmUrl));
        }

        private bool CheckZvmConnection(string zvmUrl)
        {
            try
            {
                // The https scheme is added here, so zvmUrl is expected without one. Passing a
                // full URL would produce a doubled scheme.
                return m_zvmApiClient.CheckZvmConnection($"https://{zvmUrl}");
            }
            catch (Exception ex)
            {
                m_logger.Error(ex, "Exception occured on checking the ZVM connectivity.");
                return false;
            }
        }
    }
}
