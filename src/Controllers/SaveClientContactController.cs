/*
 * Saves a client's additional contact. Post rejects a null body, runs every data-annotation rule
 * on the model and joins any failures into one invalid-parameter message. SaveClientContact then
 * logs, hashes the password and hands the model to the data provider. The reply is the contact's
 * Id as it stands after the save, and exceptions in either method become internal-error responses.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using SLib.Logger;
using JalneNia.CustomerBookingAPI.Filters;
using JalneNia.CustomerBookingAPI.Models.BodyModels;

namespace JalneNia.CustomerBookingAPI.Controllers
{

    /// <summary>
    /// Save the client addditional contact 
    /// </summary>
    [ForceHttps]
    [Authorize]
    [CompressContent]
    public class SaveClientContactController : BaseController
    {
        private static readonly ILogWrapper m_Log = LogWrapperManager.GetLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType, null);

        /// <summary>
        /// Save updated client contact
        /// </summary>
        /// <param name="clientContact">Client contact details</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<HttpResponseMessage> Post([FromBody] SaveClientContactBodyModel clientContact)
        {
            try
            {
                if (clientContact == null)
                {
                    return InvalidParameterValue("Invalid or empty clientContact");
                }
                var validationContext = new System.ComponentModel.DataAnnotations.ValidationContext(clientContact);
                var results = new System.Collections.Generic.List<System.ComponentModel.DataAnnotations.ValidationResult>();
                // With validateAllProperties set to true, every attribute is checked, not only
                // Required; nested objects are not validated.
                var valid = System.ComponentModel.DataAnnotations.Validator.TryValidateObject(clientContact, validationContext, results, validateAllProperties: true);
                if (!valid)
                {
                    // Failures are joined with ", ", so the messages "A" and "B" become "A, B".
                    var message = string.Join(", ", results.Select(r => r.ErrorMessage));
                    return InvalidParameterValue(message);
                }

                return await SaveClientContact(clientContact);
            }
            catch (Exception ex)
            {
                return InternalError(null, ex);
            }
        }

        private async Task<HttpResponseMessage> SaveClientContact(SaveClientContactBodyModel contact)
        {
            try
            {
                m_Log.DebugFormat("SaveClientContact... {0}", GetUserAgent());

                Settings instance = Settings.Instance;
                if (m_Log.IsDebugEnabled && instance.LogSaveRequests && instance.LogDetailed)
                {
                    // The plain password is held aside and cleared so it stays out of the
                    // serialized log entry, then restored because the hashing step below still
                    // reads it.
                    string password = contact.Password;
                    contact.Password = null;
                    m_Log.DebugFormat("Send supplier confirmation number: {0}",
                        Newtonsoft.Json.JsonConvert.SerializeObject(contact), Newtonsoft.Json.Formatting.Indented);
                    contact.Password = password;
                }

                // A null, empty or whitespace-only password is saved unchanged. Otherwise it is
                // trimmed and replaced by its SHA1 hash from TransCrypt, so leading or trailing
                // spaces do not change the stored value.
                if (!string.IsNullOrWhiteSpace(contact.Password))
                {
                    string encryptedPassword = SLib.Security.TransCrypt.ComputeHash(contact.Password.Trim(), SLib.Security.TransCrypt.HashAlgorithmEnum.SHA1, "JalneNia", false);
                    contact.Password = encryptedPassword;
                }

                await DataProvider.SaveClientContact(contact);

                // Id is read after the save, so any value the data provider assigns to the model
                // is what the caller receives.
                return this.Request.CreateResponse(HttpStatusCode.OK, contact.Id);
            }
            catch (Exception ex)
            {

                return InternalError("Could not save client contact", ex);
            }
            finally
            {
            }
        }
     
    }
}
