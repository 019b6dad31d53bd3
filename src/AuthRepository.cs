/*
 * Gives the OAuth providers asynchronous lookups of users, accounts, apps and API keys over a
 * synchronous data provider obtained at construction. Each method logs the attempt and then runs
 * the provider call on the thread pool via Task.Run; ConfigureAwait(false) keeps it from resuming
 * on the captured context. The shown callers create one instance per lookup inside a using block.
 */
using SLib.Logger;
using System;
using System.Data.Common;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Web;
using System.Web.Security;
using JalneNia;
using JalneNia.CustomerBookingAPI.DataProvider;

namespace JalneNia.CustomerBookingAPI
{
    public class AuthRepository : IDisposable
    {
        private IJalneNiaAPIAuthRepository m_Repository;
        /// <summary>
        /// Field initializers run inside the constructor, so GetCurrentMethod's DeclaringType is
        /// AuthRepository and the logger is named after this class.
        /// </summary>
        readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        public AuthRepository()
        {
            m_Repository = WebAPIDataProvider.GetInstance(Settings.Instance);
        }

        public async Task<IdentityUser> FindUser(string userName, string password, string userAgent, string key)
        {
            return await Task.Run<IdentityUser>(() =>
            {
                // The password is logged as a fixed "***" and the user agent only when non-empty,
                // e.g. "Checking user: u1:*** (UserAgent: curl)"; the key is not logged.
                m_Log.InfoFormat("Checking user: {0}:{1}{2}", userName, "***"
                    , string.IsNullOrEmpty(userAgent) ? "" : string.Format(" (UserAgent: {0})", userAgent));


                return m_Repository.GetIdentityUser(userName, password, key);
            }).ConfigureAwait(false);
        }

        public async Task<IdentityUser> FindAppSecretUser(string username, string appId, string appKey, string userAgent, string apiKey)
        {
            return await Task.Run<IdentityUser>(() =>
            {
                // The format joins appId and the mask with no separator, e.g. "Checking user:
                // u1:app7*** (UserAgent: x)"; appKey and apiKey are not logged.
                m_Log.InfoFormat("Checking user: {0}:{1}{2}{3}", username, appId, "***"
                    , string.IsNullOrEmpty(userAgent) ? "" : string.Format(" (UserAgent: {0})", userAgent));


                return m_Repository.GetIdentityAppSecretUser(username, appId, appKey, apiKey);
            }).ConfigureAwait(false);
        }

        public async Task<IdentityAppUser> FindAppUser(string appId, string appKey,string userAgent, string apiKey)
        {
            return await Task.Run<IdentityAppUser>(() =>
            {
                m_Log.InfoFormat("Checking user: {0}:{1}{2}", appId, "***"
                    , string.IsNullOrEmpty(userAgent) ? "" : string.Format(" (UserAgent: {0})", userAgent));


                return m_Repository.GetIdentityAppUser(appId, appKey, apiKey);
            }).ConfigureAwait(false);
        }

        public async Task<IdentityAccountUser> FindAccountUser(string userName, string password, string accountNumber, string userAgent)
        {
            return await Task.Run<IdentityAccountUser>(() =>
            {
                // Here the account number follows the mask directly, e.g. "u1:***12345".
                m_Log.InfoFormat("Checking user: {0}:{1}{2}{3}", userName, "***", accountNumber
                    , string.IsNullOrEmpty(userAgent) ? "" : string.Format(" (UserAgent: {0})", userAgent));


                return m_Repository.GetAccountUser(userName, password, accountNumber);
            }).ConfigureAwait(false);
        }

        public async Task<string> APIKey(long Id)
        {
            return await Task.Run<string>(() =>
            {
                return m_Repository.GetAPIKey(Id);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Only drops the reference to the provider instance without disposing it, so the object
        /// must not be used after disposal.
        /// </summary>
        public void Dispose()
        {
            m_Repository = null;
        }
    }
}
