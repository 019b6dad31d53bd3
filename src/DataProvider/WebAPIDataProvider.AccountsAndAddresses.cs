/*
 * Wraps stored procedure calls that save card payment responses, check whether an account may book
 * on invoice, resolve a client id from an API key, register and update users with their passenger
 * records, log accounts in, and read or write addresses. Each method moves its database work onto
 * a thread-pool task, opens a transaction on the shared DB object, binds inputs and output
 * parameters, executes, copies outputs into a result model, commits, and on any exception rolls
 * back and rethrows. Methods that open the transaction with false build and dispose their own
 * command and log failures through DBManager.LogCommandError with m_Log. The others hand a
 * parameter-filling delegate to ExecuteTDCommand. Several writes stamp the class-level UserId as
 * P_RefUser, and RegisterUser and UpdateProfile chain two procedures in one transaction, the
 * second fed by the first one's output.
 */
using Newtonsoft.Json;
using SLib.Logger;
using SLib.TDData.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Threading.Tasks;
using JalneNia.CustomerBookingAPI.Models;
namespace JalneNia.CustomerBookingAPI.DataProvider
{
    public partial class WebAPIDataProvider : IJalneNiaAPIDataProvider, IJalneNiaAPIAuthRepository
    {
        /// <summary>
        /// Persists a gateway payment response and returns the same instance it was given, with Id
        /// replaced by the key the procedure reports; OrderId and CreatedAt are converted before
        /// binding, so a value that cannot convert throws inside the try, which rolls back and
        /// logs.
        /// </summary>
        public async Task<CCPaymentResponseModel> SaveCreditCardResponse(CCPaymentResponseModel CCPaymentResponse)
        {
            return await Task.Run(() =>
            {
                // The null check runs inside the task, before any transaction is opened, so a null
                // argument surfaces as a faulted task when awaited and leaves nothing to roll
                // back.
                if (CCPaymentResponse == null)
                {
                    throw new ArgumentNullException("CCPaymentResponseModel is Empty");
                }
                // Declared outside the try so the catch can pass it to the error logger and the
                // finally can dispose it; it stays null if CreateCommand itself throws, hence the
                // null test before Dispose.
                ITDCommand cmd = null;
                ITDTransaction transaction = this.DB.BeginTransaction(false);
                try
                {
                    cmd = this.DB.CreateCommand("BookingAPINew_CCPaymentResponse_I", "@P_Result", transaction);
                    this.DB.AddParameter(cmd, "P_Id", DBType.Int64).Value = CCPaymentResponse.Id;
                    this.DB.AddParameter(cmd, "P_txnID", DBType.AnsiString).Value = CCPaymentResponse.BankTransactionId;
                    this.DB.AddParameter(cmd, "P_TransactionObjectID", DBType.Int64).Value = Convert.ToInt64(CCPaymentResponse.OrderId);
                    this.DB.AddParameter(cmd, "P_responseCode", DBType.AnsiString).Value = CCPaymentResponse.GatewayResponseCode;
                    this.DB.AddParameter(cmd, "P_responseText", DBType.AnsiString).Value = CCPaymentResponse.GatewayResponseMessage;
                    this.DB.AddParameter(cmd, "P_MerchantCode", DBType.AnsiString).Value = CCPaymentResponse.MerchantCode;
                    this.DB.AddParameter(cmd, "P_CustomerCode", DBType.AnsiString).Value = CCPaymentResponse.CustomerCode;
                    this.DB.AddParameter(cmd, "P_statusDescription", DBType.AnsiString).Value = CCPaymentResponse.Status;
                    this.DB.AddParameter(cmd, "P_Ip", DBType.AnsiString).Value = CCPaymentResponse.Ip;
                    this.DB.AddParameter(cmd, "P_TransactionDate", DBType.DateTime).Value = Convert.ToDateTime(CCPaymentResponse.CreatedAt);
                    this.DB.AddParameter(cmd, "P_ErrorCode", DBType.AnsiString).Value = CCPaymentResponse.ErrorCode;
                    // A missing amount is stored as zero rather than left null, e.g. Amount null
                    // gives 0 and Amount 12.50 gives 12.50m.
                    this.DB.AddParameter(cmd, "P_TransactionAmount", DBType.Decimal).Value = !CCPaymentResponse.Amount.HasValue ? 0 : Convert.ToDecimal(CCPaymentResponse.Amount);
                    this.DB.AddParameter(cmd, "P_CRNNumber", DBType.AnsiString).Value = CCPaymentResponse.CRNNumber;
                    this.DB.AddParameter(cmd, "P_Token", DBType.AnsiString).Value = CCPaymentResponse.Token;
                    // Both reference columns receive the fixed value 3 on every save; nothing on
                    // the model changes them.
                    this.DB.AddParameter(cmd, "P_RefCreditCardTransactionObject", DBType.Int64).Value = 3L;
                    this.DB.AddParameter(cmd, "P_RefCreditCardTransactionType", DBType.Int64).Value = 3L;
                    this.DB.AddParameter(cmd, "P_RefUser", DBType.Int64).Value = UserId;
                    this.DB.AddParameter(cmd, "P_BookingApiKey", DBType.AnsiString).Value = CCPaymentResponse.BookingApiKey;
                    // The output parameter is registered after all inputs and read only after
                    // ExecuteNonQuery, since it holds no value before the procedure runs.
                    IDbDataParameter myparam = this.DB.AddParameter(cmd, "P_Result", DBType.Int64, ParameterDirection.Output);
                    cmd.ExecuteNonQuery();
                    // Overwrites the caller's Id in place, so whatever the caller passed as Id is
                    // replaced by the procedure's result once execution succeeds.
                    CCPaymentResponse.Id = Convert.ToInt64(myparam.Value);
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // Rollback runs before logging, so the transaction is undone even if the
                    // logging call throws; the bare throw keeps the original stack trace.
                    transaction.Rollback();
                    DBManager.LogCommandError("SaveCreditCardResponse", ex, cmd, m_Log);
                    throw;
                }
                finally
                {
                    if (cmd != null)
                    {
                        cmd.Dispose();
                    }
                }
                return CCPaymentResponse;
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Asks the database whether the account, identified by number and booking API key, may
        /// create an invoice booking, returning the yes/no flag and the message the procedure
        /// writes to its two output parameters.
        /// </summary>
        public async Task<ValidateBookingInvoiceModel> GetValidateBookingInvoice(ValidateBookingInvoiceBodyModel validateBookingInvoiceBodyModel)
        {
            return await Task.Run(() =>
            {
                ITDTransaction transaction = this.DB.BeginTransaction(true);
                try
                {
                    // Created outside the delegate so the delegate can fill it through the
                    // closure; ExecuteTDCommand's own return value is not used.
                    ValidateBookingInvoiceModel validateBookingInvoiceResultModel = new ValidateBookingInvoiceModel();
                    this.DB.ExecuteTDCommand(this.DB.CreateCommand("BookingAPINew_ValidateBookingInvoice_S", string.Empty, transaction), delegate (ITDCommand cmd)
                    {
                        this.DB.AddParameter(cmd, "P_AccountNumber", DBType.AnsiString).Value = validateBookingInvoiceBodyModel.AccountNumber;
                        this.DB.AddParameter(cmd, "P_BookingApiKey", DBType.AnsiString).Value = validateBookingInvoiceBodyModel.BookingApiKey;
                        IDbDataParameter AllowedToCreateInvoiceBooking = this.DB.AddParameter(cmd, "P_AllowedToCreateInvoiceBooking", DBType.Boolean, System.Data.ParameterDirection.Output);
                        IDbDataParameter ValidationMessage = this.DB.AddParameter(cmd, "P_ValidationMessage", DBType.AnsiString, System.Data.ParameterDirection.Output);
                        cmd.ExecuteNonQuery();
                        validateBookingInvoiceResultModel.AllowedToCreateInvoiceBooking = Convert.ToBoolean(AllowedToCreateInvoiceBooking.Value);
                        validateBookingInvoiceResultModel.ValidationMessage = Convert.ToString(ValidationMessage.Value);
                    });
                    // The transaction is committed even though this call only reads outputs, so
                    // every path through the try either commits or rolls back.
                    transaction.Commit();
                    return validateBookingInvoiceResultModel;
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Maps an API key to a client id through an output parameter; the nullable starts as null
        /// and is replaced by the converted output once the delegate has run.
        /// </summary>
        public async Task<long?> GetClientId(string apiKey)
        {
            return await Task.Run(() =>
            {
                ITDTransaction transaction = this.DB.BeginTransaction(true);
                try
                {
                    long? clientId = null;

                    this.DB.ExecuteTDCommand(this.DB.CreateCommand("BookingAPINew_GetClientId_S", string.Empty, transaction), delegate (ITDCommand cmd)
                    {
                        this.DB.AddParameter(cmd, "P_ApiKey", DBType.AnsiString).Value = apiKey;
                        IDbDataParameter ClientId = this.DB.AddParameter(cmd, "P_ClientId", DBType.Int64, System.Data.ParameterDirection.Output);
                        cmd.ExecuteNonQuery();
                        clientId = Convert.ToInt64(ClientId.Value);
                    });
                    transaction.Commit();
                    return clientId;
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Registers a user, then inserts a matching passenger record in the same transaction, so a
        /// failure in the passenger insert rolls back the user insert as well; the returned model
        /// carries only the new user id.
        /// </summary>
        public async Task<RegisterUserModel> RegisterUser(RegisterUserBodyModel registerUserBodyModel)
        {
            return await Task.Run(() =>
            {
                ITDTransaction transaction = this.DB.BeginTransaction(true);
                try
                {
                    RegisterUserModel registerUserResultModel = new RegisterUserModel();
                    this.DB.ExecuteTDCommand(this.DB.CreateCommand("CustomerAPI_RegisterUser_I", string.Empty, transaction), delegate (ITDCommand cmd)
                    {
                        this.DB.AddParameter(cmd, "P_Email", DBType.AnsiString).Value = registerUserBodyModel.Email;
                        this.DB.AddParameter(cmd, "P_FirstName", DBType.AnsiString).Value = registerUserBodyModel.FirstName;
                        this.DB.AddParameter(cmd, "P_LastName", DBType.AnsiString).Value = registerUserBodyModel.LastName;
                        this.DB.AddParameter(cmd, "P_Phone", DBType.AnsiString).Value = registerUserBodyModel.Phone;
                        this.DB.AddParameter(cmd, "P_LoginName", DBType.AnsiString).Value = registerUserBodyModel.LoginName;
                        this.DB.AddParameter(cmd, "P_Password", DBType.AnsiString).Value = registerUserBodyModel.Password;
                        this.DB.AddParameter(cmd, "P_RefUser", DBType.Int64).Value = UserId;
                        this.DB.AddParameter(cmd, "P_RefClient", DBType.Int64).Value = registerUserBodyModel.ClientId;
                        this.DB.AddParameter(cmd, "P_BookingApiKey", DBType.AnsiString).Value = registerUserBodyModel.BookingApiKey;
                        IDbDataParameter result = this.DB.AddParameter(cmd, "P_Result", DBType.Int64, System.Data.ParameterDirection.Output);
                        cmd.ExecuteNonQuery();
                        // The procedure's Int64 output is narrowed to Int32; a value above
                        // int.MaxValue makes Convert.ToInt32 throw OverflowException, which rolls
                        // the whole registration back.
                        registerUserResultModel.UserId = Convert.ToInt32(result.Value);
                    });
                    // Must run after the first command, because P_RefContact below takes the user
                    // id that command just produced.
                    this.DB.ExecuteTDCommand(this.DB.CreateCommand("CustomerAPI_Passenger_I", string.Empty, transaction), delegate (ITDCommand cmdP)
                    {
                        this.DB.AddParameter(cmdP, "P_Email", DBType.AnsiString).Value = registerUserBodyModel.Email;
                        // Passenger names are upper-cased with the current culture while the user
                        // record keeps the original casing, e.g. "Ann" becomes "ANN"; a null first
                        // or last name throws here and undoes the user insert.
                        this.DB.AddParameter(cmdP, "P_FirstName", DBType.AnsiString).Value = registerUserBodyModel.FirstName.ToUpper();
                        this.DB.AddParameter(cmdP, "P_LastName", DBType.AnsiString).Value = registerUserBodyModel.LastName.ToUpper();
                        this.DB.AddParameter(cmdP, "P_Phone", DBType.AnsiString).Value = registerUserBodyModel.Phone;
                        this.DB.AddParameter(cmdP, "P_RefContact", DBType.Int64).Value = registerUserResultModel.UserId;
                        this.DB.AddParameter(cmdP, "P_RefClient", DBType.Int64).Value = registerUserBodyModel.ClientId;
                        this.DB.AddParameter(cmdP, "P_RefUser", DBType.Int64).Value = UserId;
                        IDbDataParameter resultP = this.DB.AddParameter(cmdP, "P_Result", DBType.Int64, System.Data.ParameterDirection.Output);
                        cmdP.ExecuteNonQuery();
                    });
                    transaction.Commit();
                    return registerUserResultModel;
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Updates a user's details and, when the procedure reports a contact, the linked passenger
        /// record, all in one transaction; the model built inside the task is discarded because
        /// this method returns a plain Task.
        /// </summary>
        public async Task UpdateProfile(RegisterUserBodyModel registerUserBodyModel)
        {
            await Task.Run(() =>
            {
                if (registerUserBodyModel == null)
                {
                    throw new ArgumentNullException("register user is Empty");
                }
                // Null and zero are treated alike, e.g. Id null becomes 0 and throws, while Id 5
                // proceeds to the update.
                if ((registerUserBodyModel.Id ?? 0) == 0)
                {
                    throw new ArgumentNullException("Contact id cannot be null or zero");
                }
                ITDCommand cmd = null;
                ITDTransaction transaction = this.DB.BeginTransaction(false);
                try
                {
                    RegisterUserModel registerUserResultModel = new RegisterUserModel();
                    cmd = this.DB.CreateCommand("CustomerAPI_UserDetails_U", string.Empty, transaction);
                    this.DB.AddParameter(cmd, "P_Id", DBType.Int64).Value = registerUserBodyModel.Id;  //contactId
                    this.DB.AddParameter(cmd, "P_FirstName", DBType.AnsiString).Value = registerUserBodyModel.FirstName;
                    this.DB.AddParameter(cmd, "P_LastName", DBType.AnsiString).Value = registerUserBodyModel.LastName;
                    this.DB.AddParameter(cmd, "P_PhoneNo", DBType.AnsiString).Value = registerUserBodyModel.Phone;
                    this.DB.AddParameter(cmd, "P_Email", DBType.AnsiString).Value = registerUserBodyModel.Email;
                    this.DB.AddParameter(cmd, "P_BookingApiKey", DBType.AnsiString).Value = registerUserBodyModel.BookingApiKey;
                    this.DB.AddParameter(cmd, "P_RefUser", DBType.Int64).Value = UserId;
                    IDbDataParameter result = this.DB.AddParameter(cmd, "P_Result", DBType.Int64, System.Data.ParameterDirection.Output);
                    IDbDataParameter resultRefClient = this.DB.AddParameter(cmd, "P_ResultRefClient", DBType.Int64, System.Data.ParameterDirection.Output);
                    cmd.ExecuteNonQuery();
                    // Contact and client ids come back from the procedure rather than from the
                    // request body, and the passenger update below uses these returned values.
                    int RefContact = Convert.ToInt32(result.Value);
                    int RefClient = Convert.ToInt32(resultRefClient.Value);
                    // The passenger update is skipped when the reported contact is zero or
                    // negative, so only the user-details update is committed in that case.
                    if (RefContact > 0)
                    {
                        // The passenger command goes through ExecuteTDCommand, not the cmd
                        // variable, so a failure here is logged with the first command's details,
                        // and the finally disposes only that first command.
                        this.DB.ExecuteTDCommand(this.DB.CreateCommand("CustomerAPI_Passenger_U", string.Empty, transaction), delegate (ITDCommand cmdP)
                        {
                            this.DB.AddParameter(cmdP, "P_Email", DBType.AnsiString).Value = registerUserBodyModel.Email;
                            // Same upper-casing as in RegisterUser, so passenger names stay
                            // upper-case after an update.
                            this.DB.AddParameter(cmdP, "P_FirstName", DBType.AnsiString).Value = registerUserBodyModel.FirstName.ToUpper();
                            this.DB.AddParameter(cmdP, "P_LastName", DBType.AnsiString).Value = registerUserBodyModel.LastName.ToUpper();
                            this.DB.AddParameter(cmdP, "P_Phone", DBType.AnsiString).Value = registerUserBodyModel.Phone;
                            this.DB.AddParameter(cmdP, "P_RefContact", DBType.Int64).Value = RefContact;
                            this.DB.AddParameter(cmdP, "P_RefClient", DBType.Int64).Value = RefClient;
                            this.DB.AddParameter(cmdP, "P_RefUser", DBType.Int64).Value = UserId;
                            cmdP.ExecuteNonQuery();
                        });
                    }
                    transaction.Commit();
                    return registerUserResultModel;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("UpdateProfile", ex, cmd, m_Log);
                    throw;
                }
                finally
                {
                    if (cmd != null)
                    {
                        cmd.Dispose();
                    }
                }
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Checks account credentials against the procedure, and DbGetObject maps its result into
        /// an AccountLogin that replaces the empty instance created first.
        /// </summary>
        public async Task<AccountLogin> AccountLogin(AccountLoginBodyModel accountLoginBodyModel)
        {
            return await Task.Run(() =>
            {
                ITDTransaction transaction = this.DB.BeginTransaction(true);
                try
                {
                    AccountLogin result = new AccountLogin();
                    this.DB.ExecuteTDCommand(this.DB.CreateCommand("CustomerAPI_AccountLogin_S", string.Empty, transaction), delegate (ITDCommand cmd)
                    {
                        this.DB.AddParameter(cmd, "P_AccountNumber", DBType.AnsiString).Value = accountLoginBodyModel.AccountNumber;
                        this.DB.AddParameter(cmd, "P_Password", DBType.AnsiString).Value = accountLoginBodyModel.Password;
                        this.DB.AddParameter(cmd, "P_BookingApiKey", DBType.AnsiString).Value = accountLoginBodyModel.BookingApiKey;
                        result = this.DB.DbGetObject<AccountLogin>(cmd);
                    });
                    transaction.Commit();
                    return result;
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Fetches addresses for a set of ids by packing them into one delimited string for the
        /// procedure, since the procedure takes no array parameter.
        /// </summary>
        public async Task<List<AddressBodyModel>> GetAddresses(int[] passengerAdderessIds)
        {
            return await Task.Run(() =>
            {
                ITDTransaction transaction = this.DB.BeginTransaction(true);
                try
                {
                    // 126 is only the builder's starting capacity; it grows as needed for longer
                    // id lists.
                    StringBuilder passengerAddIdBuilder = new StringBuilder(126);
                    foreach (var passengerAdderessId in passengerAdderessIds)
                    {
                        // Each id is followed by a tilde, including the last, e.g. [12, 40]
                        // becomes "12~40~"; an empty array appends nothing, and a null array
                        // throws here and is rolled back.
                        passengerAddIdBuilder.AppendFormat("{0}~", passengerAdderessId);
                    }
                    string passengerAddIdDelimitedList = passengerAddIdBuilder.ToString();
                    List<AddressBodyModel> result = new List<AddressBodyModel>();
                    this.DB.ExecuteTDCommand(this.DB.CreateCommand("CustomerAPI_GetPassengerAdd_S", string.Empty, transaction), delegate (ITDCommand cmd)
                    {
                        this.DB.AddParameter(cmd, "P_PassAddIdDelimitedList", DBType.AnsiString).Value = passengerAddIdDelimitedList;
                        // DbGetList maps the procedure's rows to models, replacing the empty list
                        // created above.
                        result = this.DB.DbGetList<AddressBodyModel>(cmd);
                    });
                    transaction.Commit();
                    return result;
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Sends one address to the CustomerAPI_Address_IU procedure together with its Action
        /// value; the code itself does not branch on Action, and the result model carries only the
        /// AddressId the procedure reports.
        /// </summary>
        public async Task<AddressBodyModel> UpdateAddress(AddressBodyModel addressBody)
        {
            return await Task.Run(() =>
            {
                if (addressBody == null)
                {
                    throw new ArgumentNullException("addressBody is Empty");
                }
                ITDCommand cmd = null;
                ITDTransaction transaction = this.DB.BeginTransaction(false);
                try
                {
                    AddressBodyModel addressResultModel = new AddressBodyModel();
                    cmd = this.DB.CreateCommand("CustomerAPI_Address_IU", string.Empty, transaction);
                    this.DB.AddParameter(cmd, "P_Id", DBType.Int64).Value = addressBody.AddressId;
                    // P_ContactId takes the UserId carried on the address body, not the
                    // class-level UserId used as P_RefUser elsewhere in this class.
                    this.DB.AddParameter(cmd, "P_ContactId", DBType.Int64).Value = addressBody.UserId;
                    this.DB.AddParameter(cmd, "P_PassengerId", DBType.Int64).Value = addressBody.PassengerId;
                    this.DB.AddParameter(cmd, "P_Address", DBType.AnsiString).Value = addressBody.Address;
                    this.DB.AddParameter(cmd, "P_SuburbId", DBType.AnsiString).Value = addressBody.SuburbId;
                    this.DB.AddParameter(cmd, "P_Postcode", DBType.AnsiString).Value = addressBody.Postcode;
                    this.DB.AddParameter(cmd, "P_StateId", DBType.AnsiString).Value = addressBody.StateId;
                    this.DB.AddParameter(cmd, "P_Description", DBType.AnsiString).Value = addressBody.Description;
                    this.DB.AddParameter(cmd, "P_Action", DBType.AnsiString).Value = addressBody.Action;
                    this.DB.AddParameter(cmd, "P_BookingApiKey", DBType.AnsiString).Value = addressBody.BookingApiKey;
                    IDbDataParameter result = this.DB.AddParameter(cmd, "P_Result", DBType.Int64, System.Data.ParameterDirection.Output);
                    cmd.ExecuteNonQuery();
                    // Only AddressId is set on the returned model; every other field keeps its
                    // default, so a caller needing the saved values must keep its own input.
                    addressResultModel.AddressId = Convert.ToInt64(result.Value);
                    transaction.Commit();
                    return addressResultModel;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    // The logged command is the one built above; because cmd is assigned before
                    // any parameter is added, a failure while binding is still logged with the
                    // partly built command.
                    DBManager.LogCommandError("UpdateAddress", ex, cmd, m_Log);
                    throw;
                }
                finally
                {
                    if (cmd != null)
                    {
                        cmd.Dispose();
                    }
                }
            }).ConfigureAwait(false);
        }
    }
}
