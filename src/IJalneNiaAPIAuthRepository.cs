/*
 * Declares asynchronous lookups that turn credential combinations (user name and password, app id
 * and keys, or account number) into identity objects, plus fetching an API key by numeric id.
 */
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace JalneNia.CustomerBookingAPI
{
   public interface IJalneNiaAPIAuthRepository
   {
      Task<IdentityUser> GetIdentityUser(string userName, string password, string key);
      Task<IdentityAppUser> GetIdentityAppUser(string appId, string appKey, string apiKey);
      Task<IdentityUser> GetIdentityAppSecretUser(string username, string appId, string appKey, string apiKey);
      Task<string> GetAPIKey(long Id);
      Task<IdentityAccountUser> GetAccountUser(string userName, string password, string accountNumber);
   }
}
