/*
 * Reads card records through stored procedures, each method running its synchronous database work
 * on a thread-pool task with Task.Run. Every call opens a transaction from DB, passes it to the
 * command, commits after the list is read, and on any exception rolls back and rethrows. Both
 * lookups send the caller's booking API key with their filter value.
 */
using SLib.TDData.Core;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using System.Threading.Tasks;
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.CustomerBookingAPI.DataProvider;

namespace JalneNia.CustomerBookingAPI.DataProvider
{
    public partial class WebAPIDataProvider : IJalneNiaAPIDataProvider, IJalneNiaAPIAuthRepository
    {
        #region "Credit and Debit Card Asynchronous"

        /// <summary>
        /// Looks up the cards whose ids are listed in the request body.
        /// </summary>
        public async Task<List<GetCardsModel>> GetCreditCards(CreditCardBodyModel creditCardBodyModel)
        {
            return await Task.Run(() =>
            {
                var dbTran = DB.BeginTransaction(true);
                try
                {
                    // 126 is only the starting capacity; the builder grows for longer id lists.
                    var sb = new StringBuilder(126);
                    foreach (long? cardId in creditCardBodyModel.Ids)
                    {
                        // Every id is followed by a tilde, and a null id formats as empty, so ids
                        // {5, null, 12} become "5~~12~" and an empty list becomes an empty string.
                        sb.AppendFormat("{0}~", cardId);
                    }

                    var cardsIdDelimitedList = sb.ToString();


                    // The callback replaces this empty list with the rows the procedure returns.
                    List<GetCardsModel> result = new List<GetCardsModel>();
                    DB.ExecuteTDCommand(
                    DB.CreateCommand("CustomerAPI_GetCardDetails_S", string.Empty, dbTran),
                    cmd =>
                    {
                        DB.AddParameter(cmd, "P_CardsIdDelimitedList", DBType.String).Value = cardsIdDelimitedList;
                        DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = creditCardBodyModel.BookingApiKey;
                        result = DB.DbGetList<GetCardsModel>(cmd);
                    });
                    // The commit comes only after DbGetList has read the results inside the
                    // callback.
                    dbTran.Commit();
                    return result;
                }
                catch (Exception)
                {
                    // The bare throw rethrows the original exception with its stack trace after
                    // the rollback.
                    dbTran.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Same transaction flow as GetCreditCards, but filters by one passenger id instead of an
        /// id list.
        /// </summary>
        public async Task<List<GetCardsModel>> GetCreditCardsByPassenger(CreditCardBodyModel creditCardBodyModel)
        {
            return await Task.Run(() =>
            {
                var dbTran = DB.BeginTransaction(true);
                try
                {

                    List<GetCardsModel> result = new List<GetCardsModel>();
                    DB.ExecuteTDCommand(
                    DB.CreateCommand("CustomerAPI_GetCCByPassenger_S", string.Empty, dbTran),
                    cmd =>
                    {
                        DB.AddParameter(cmd, "P_PassengerId", DBType.String).Value = creditCardBodyModel.PassengerId;

                        DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = creditCardBodyModel.BookingApiKey;
                        result = DB.DbGetList<GetCardsModel>(cmd);
                    });
                    dbTran.Commit();
                    return result;
                }
                catch (Exception)
                {
                    dbTran.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }

        #endregion
    }
}
