/*
 * Runs stored-procedure calls for supplier confirmation, cancellation, export and import of
 * bookings, suburb distances, notice hours, region ports, drivers and port time info, each wrapped
 * in Task.Run so the blocking database work leaves the caller's thread. Every method opens a
 * transaction on the shared DB object: queries pass true to BeginTransaction, while the write
 * methods call it without arguments. Writes follow one pattern: create the command, bind the
 * parameters, execute, then commit; on failure they roll back, log through LogCommandError with
 * m_Log and rethrow, and the finally block disposes the command. Reads map rows to models through
 * DbGetList, DbGetObject or a hand-written IDataReader loop. SaveImportBookingResults depends on
 * order: the booking rows are written first so that their returned ids can key the sundry rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using JalneNia.CustomerBookingAPI.Models;

namespace JalneNia.CustomerBookingAPI.DataProvider
{
    public partial class WebAPIDataProvider : IJalneNiaAPIDataProvider, IJalneNiaAPIAuthRepository
    {
        /// <summary>
        /// Writes the supplier's confirmation details for one booking, stamped with the provider's
        /// UserId, in a single committed transaction. The null check runs inside the task, so the
        /// ArgumentNullException reaches the caller when the returned task is awaited, not when the
        /// method is called.
        /// </summary>
        public async Task SendSupplierConfirmationNumber(UpdateSuppBookingModel UpdateSuppBookingModel)
        {
            await Task.Run(() => {

                if (UpdateSuppBookingModel == null)
                {
                    throw new ArgumentNullException("UpdateSupplierBooking is Empty");
                }

                // Declared before the try so the catch can pass it to LogCommandError and the
                // finally can dispose it; it stays null if CreateCommand itself fails, hence the
                // null-conditional dispose.
                SLib.TDData.Core.ITDCommand cmd = null;
                SLib.TDData.Core.ITDTransaction tran = DB.BeginTransaction();

                try
                {
                    cmd = DB.CreateCommand("BookingAPI_SupplierBooking_U", string.Empty, tran);
                    DB.AddParameter(cmd, "P_BookingNumber", SLib.TDData.Core.DBType.AnsiString).Value = UpdateSuppBookingModel.BookingNumber;
                    DB.AddParameter(cmd, "P_ConfirmationNumber", SLib.TDData.Core.DBType.AnsiString).Value = UpdateSuppBookingModel.SupplierConfirmationNo;
                    DB.AddParameter(cmd, "P_OffloadCost", SLib.TDData.Core.DBType.Decimal).Value = UpdateSuppBookingModel.OffloadCost;
                    DB.AddParameter(cmd, "P_DriverName", SLib.TDData.Core.DBType.AnsiString).Value = UpdateSuppBookingModel.DriverName;
                    DB.AddParameter(cmd, "P_DriverMobileNumber", SLib.TDData.Core.DBType.AnsiString).Value = UpdateSuppBookingModel.DriverMobileNumber;
                    DB.AddParameter(cmd, "P_RegoNumber", SLib.TDData.Core.DBType.AnsiString).Value = UpdateSuppBookingModel.RegoNumber;
                    DB.AddParameter(cmd, "P_RefUser", SLib.TDData.Core.DBType.Int64).Value = UserId;
                    DB.AddParameter(cmd, "P_IsViewed", SLib.TDData.Core.DBType.Boolean).Value = UpdateSuppBookingModel.Viewed;
                    cmd.ExecuteNonQuery();

                    // Commit only after ExecuteNonQuery succeeds; any exception skips this and
                    // reaches the rollback instead.
                    tran.Commit();
                }
                catch (Exception e)
                {
                    tran.Rollback();
                    // Logs with the command so the failing procedure and its bound parameters are
                    // recorded, then the bare throw keeps the original stack trace.
                    SLib.TDData.Core.DBManager.LogCommandError("UpdateSupplierBooking", e, cmd, m_Log);
                    throw;
                }
                finally
                {

                    cmd?.Dispose();
                }
             }).ConfigureAwait(false);

        }

        /// <summary>
        /// Returns the legs between a delimited list of suburb ids with their totals. An empty or
        /// null leg list leaves TotalDistance, StartSuburb and EndSuburb at their defaults.
        /// </summary>
        public async Task<SuburbDistanceModel> GetSuburbDistance(SuburbDistanceBodyModel suburbDistanceBodyModel)
        {
            return await Task.Run(() => {

                SLib.TDData.Core.ITDTransaction tran = DB.BeginTransaction(true);

                try
                {
                    SuburbDistanceModel suburbDistanceModel = new SuburbDistanceModel();

                    // ExecuteTDCommand receives the created command and runs the callback that
                    // binds the parameter and fills the list. The lambda writes into the model
                    // captured from the enclosing scope.
                    DB.ExecuteTDCommand(DB.CreateCommand("BookingAPINew_GetTravelDistance_S", string.Empty, tran),
                        (cmd) =>
                        {
                            DB.AddParameter(cmd, "P_DelimitedSuburbId", SLib.TDData.Core.DBType.AnsiString).Value = suburbDistanceBodyModel.DelimitedSuburbId;
                            suburbDistanceModel.travelDistanceList = DB.DbGetList<LegDistanceModel>(cmd);
                        });

                    // The totals below are computed in memory, so the transaction can be committed
                    // before they are derived.
                    tran.Commit();

                    if (suburbDistanceModel.travelDistanceList != null && suburbDistanceModel.travelDistanceList.Count > 0)
                    {
                        // Sums every leg's distance and takes the first leg's origin and the last
                        // leg's destination. For legs A→B of 12.5 and B→C of 7.5 this gives a
                        // total of 20, a start of A and an end of C. With a single leg, both ends
                        // come from the same row.
                        suburbDistanceModel.TotalDistance = suburbDistanceModel.travelDistanceList.Select(o => o.Distance).Sum();
                        suburbDistanceModel.StartSuburb = suburbDistanceModel.travelDistanceList[0].FromSuburbDescription;
                        suburbDistanceModel.EndSuburb = suburbDistanceModel.travelDistanceList[suburbDistanceModel.travelDistanceList.Count - 1].ToSuburbDescription;
                    }
                    return suburbDistanceModel;
                }
                catch (Exception )
                {
                    tran.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);

        }

        /// <summary>
        /// Marks a booking as cancelled, using the fixed status id 12 and clearing the vehicle and
        /// chauffeur, and writes the procedure's cancel number back onto the passed-in model. The
        /// caller reads the result from that model, because the task itself returns nothing.
        /// </summary>
        public async Task SaveBookingStatus(CancelBookingModel cancelBookingModel)
        {
            await Task.Run(() => {

                if (cancelBookingModel == null)
                {
                    throw new ArgumentNullException("CancelBookingModel is Empty");
                }

                SLib.TDData.Core.ITDCommand cmd = null;
                SLib.TDData.Core.ITDTransaction tran = DB.BeginTransaction();

                try
                {
                    cmd = DB.CreateCommand("CustomerAPI_CancelBookingStatus_U", "P_CancelNumber", tran);
                    DB.AddParameter(cmd, "P_BookingId", SLib.TDData.Core.DBType.Int64).Value = cancelBookingModel.BookingId;
                    DB.AddParameter(cmd, "P_BookingStatusId", SLib.TDData.Core.DBType.Int64).Value = 12L;
                    DB.AddParameter(cmd, "P_VehicleId", SLib.TDData.Core.DBType.Int64).Value = null;
                    DB.AddParameter(cmd, "P_ChauffeurId", SLib.TDData.Core.DBType.Int64).Value = null;
                    // The status date is the server's local time from DateTime.Now, not UTC.
                    DB.AddParameter(cmd, "P_BookingStatusDate", SLib.TDData.Core.DBType.DateTime).Value = DateTime.Now;
                    DB.AddParameter(cmd, "P_BookingIsDespatched", SLib.TDData.Core.DBType.Boolean).Value = 0;
                    DB.AddParameter(cmd, "P_Notes", SLib.TDData.Core.DBType.AnsiString).Value = string.Empty;

                    DB.AddParameter(cmd, "P_CancelReason", SLib.TDData.Core.DBType.AnsiString).Value = cancelBookingModel.CancelReason;
                    // The cancelling user is recorded as the literal "CustomerAPI", while P_UserId
                    // carries the provider's numeric UserId.
                    DB.AddParameter(cmd, "P_CancelUser", SLib.TDData.Core.DBType.AnsiString).Value = "CustomerAPI";
                    DB.AddParameter(cmd, "P_UserId", SLib.TDData.Core.DBType.Int64).Value = UserId;
                    DB.AddParameter(cmd, "P_BookingApiKey", SLib.TDData.Core.DBType.AnsiString).Value = cancelBookingModel.BookingApiKey;

                    // The output parameter is kept so its value can be read after execution.
                    // Output values are only available once ExecuteNonQuery has returned.
                    var cancelNumber = DB.AddParameter(cmd, "P_CancelNumber", SLib.TDData.Core.DBType.AnsiString, ParameterDirection.Output);
                    cmd.ExecuteNonQuery();
                    // Convert.ToString turns a null or DBNull output into an empty string, so
                    // CancelNumber is never set to null here.
                    cancelBookingModel.CancelNumber = Convert.ToString(cancelNumber.Value);


                    tran.Commit();
                }
                catch (Exception e)
                {
                    tran.Rollback();
                    SLib.TDData.Core.DBManager.LogCommandError("CancelBookingStatus", e, cmd, m_Log);
                    throw;
                }
                finally
                {

                    cmd?.Dispose();
                }
            }).ConfigureAwait(false);

        }

        /// <summary>
        /// Looks up notice-hour rows for one port and vehicle type. noticeHoursBodyModel is
        /// dereferenced without a check, so a null argument fails inside the try and is rolled
        /// back, logged and rethrown.
        /// </summary>
        public async Task<List<BookingNoticeHourModel>> GetBookingNoticeHourList(NoticeHoursBodyModel noticeHoursBodyModel)
        {
            return await Task.Run(() => {

                SLib.TDData.Core.ITDCommand cmd = null;
                SLib.TDData.Core.ITDTransaction tran = DB.BeginTransaction(true);

                try
                {
                    cmd = DB.CreateCommand("ApiBookingNoticeHours_S", string.Empty, tran);
                    DB.AddParameter(cmd, "P_RefPort", SLib.TDData.Core.DBType.Int64).Value = noticeHoursBodyModel.PortId;
                    DB.AddParameter(cmd, "P_RefVehicleType", SLib.TDData.Core.DBType.Int64).Value = noticeHoursBodyModel.VehicleTypeId;

                    List<BookingNoticeHourModel> data = DB.DbGetList<BookingNoticeHourModel>(cmd);

                    tran.Commit();
                    return data;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    SLib.TDData.Core.DBManager.LogCommandError("GetBookingNoticeHourList", ex, cmd, m_Log);
                    throw;
                }
                finally
                {
                    cmd?.Dispose();
                }


            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Reads region ports with an explicit reader instead of DbGetList, so each column's null
        /// handling is spelled out below.
        /// </summary>
        public async Task<List<RegionPortModel>> GetRegionPortList()
        {
            return await Task.Run(() => {

                SLib.TDData.Core.ITDCommand cmd = null;
                SLib.TDData.Core.ITDTransaction tran = DB.BeginTransaction(true);

                try
                {
                    cmd = DB.CreateCommand("BookingAPI_RegionPort_S", "Id, Description, Code, RefPort", tran);

                    List<RegionPortModel> results = new List<RegionPortModel>();


                    // The reader is disposed by the using block before Commit, which the
                    // transaction needs because the reader must be closed first.
                    using (IDataReader readeritem = cmd.ExecuteReader())
                    {
                        // Ordinals are resolved once, before the loop; GetOrdinal throws if the
                        // procedure does not return a column with that name.
                        int colId = readeritem.GetOrdinal("Id");
                        int colDescription = readeritem.GetOrdinal("Description");
                        int colCode = readeritem.GetOrdinal("Code");
                        int colRefPort = readeritem.GetOrdinal("RefPort");
                        while (readeritem.Read())
                        {
                            // Null ids become null longs and null text becomes an empty string, so
                            // Description and Code are never null in the results.
                            results.Add(new RegionPortModel()
                            {
                                Id = readeritem.IsDBNull(colId) ? (long?)null : readeritem.GetInt64(colId),
                                Description = readeritem.IsDBNull(colDescription) ? string.Empty : readeritem.GetString(colDescription),
                                Code = readeritem.IsDBNull(colCode) ? string.Empty : readeritem.GetString(colCode),
                                RefPort = readeritem.IsDBNull(colRefPort) ? (long?)null : readeritem.GetInt64(colRefPort)
                            });
                        }
                    }
                    tran.Commit();
                    return results;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    SLib.TDData.Core.DBManager.LogCommandError("GetRegionPortList", ex, cmd, m_Log);
                    throw;
                }
                finally
                {
                    cmd?.Dispose();
                }

            }).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Builds the export payload: one query for the bookings matching the ports, suppliers,
        /// modified flag and sync time, then three child queries per booking. With 10 bookings that
        /// makes 1 + 3×10 = 31 commands, all in the same transaction.
        /// </summary>
        public async Task<List<BookingModel>> GetExportBookingList(string portIds, string supplierIds, bool isModified, DateTime syncDateTime)
        {
            return await Task.Run<List<BookingModel>>(() =>
            {

                SLib.TDData.Core.ITDTransaction tran = DB.BeginTransaction(true);

                try
                {
                    List<BookingModel> results = new List<BookingModel>();

                    DB.ExecuteTDCommand(DB.CreateCommand("ExportBookingList_S", String.Empty, tran),
                    (cmd) =>
                    {
                    DB.AddParameterWithValue(cmd, "P_RefPortIds", portIds);
                    DB.AddParameterWithValue(cmd, "P_RefSupplierId", supplierIds);
                    DB.AddParameterWithValue(cmd, "P_IsModified", isModified);
                    DB.AddParameterWithValue(cmd, "P_SyncDateTime", syncDateTime);

                        // Replaces the empty list made above, so a null from DbGetList is
                        // possible, which the check below handles.
                        results = DB.DbGetList<BookingModel>(cmd);
                    });


                    if (results != null)
                    {
                        foreach (var result in results)
                        {
                            // The child procedures are keyed by ExternalId, so that field carries
                            // the booking's database id in these export models. The points,
                            // passengers and requests lists are filled in place on each booking
                            // object.
                            DB.ExecuteTDCommand(DB.CreateCommand("ExportBookingPoint_S", string.Empty, tran),
                                (cmd) =>
                                {
                                    DB.AddParameter(cmd, "P_BookingId", SLib.TDData.Core.DBType.Int64).Value = result.ExternalId;

                                    result.BookingPointList = DB.DbGetList<BookingPointModel>(cmd);
                                });

                            DB.ExecuteTDCommand(DB.CreateCommand("ExportBookingPassenger_S", string.Empty, tran),
                            (cmd) =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", SLib.TDData.Core.DBType.Int64).Value = result.ExternalId;

                                result.BookingPassengerList = DB.DbGetList<BookingPassengerModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("ExportBookingRequest_S", string.Empty, tran),
                            (cmd) =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", SLib.TDData.Core.DBType.Int64).Value = result.ExternalId;

                                result.BookingRequestList = DB.DbGetList<BookingRequestModel>(cmd);
                            });

                        }
                    }

                    tran.Commit();

                    return results;

                }
                catch (Exception ex)
                {
                    // Unlike the write methods, this path does not call LogCommandError; the
                    // exception is only rolled back and rethrown.
                    tran.Rollback();
                    throw ex;
                }

            }).ConfigureAwait(false);

        }

        /// <summary>
        /// Passes a single bookingDetails string to ExportBooking_U along with the UserId. Only
        /// null is rejected; an empty string is still sent to the procedure.
        /// </summary>
        public async Task UpdateExportBooking(string bookingDetails)
        {
            await Task.Run(() => {

                if (bookingDetails == null)
                {
                    throw new ArgumentNullException("UpdateExportBooking is Empty");
                }

                SLib.TDData.Core.ITDCommand cmd = null;
                SLib.TDData.Core.ITDTransaction tran = DB.BeginTransaction();

                try
                {
                    cmd = DB.CreateCommand("ExportBooking_U", string.Empty, tran);
                    DB.AddParameter(cmd, "P_BookingDetails", SLib.TDData.Core.DBType.AnsiString).Value = bookingDetails;
                    DB.AddParameter(cmd, "P_RefUser", SLib.TDData.Core.DBType.Int64).Value = UserId;
                    cmd.ExecuteNonQuery();

                    tran.Commit();
                }
                catch (Exception e)
                {
                    tran.Rollback();
                    SLib.TDData.Core.DBManager.LogCommandError("UpdateExportBooking", e, cmd, m_Log);
                    throw;
                }
                finally
                {

                    cmd?.Dispose();
                }
            }).ConfigureAwait(false);

        }

        /// <summary>
        /// Returns the cancellations to export for the given ports, suppliers and sync time. This
        /// is a single query with no child lookups, and the rows are mapped to CancelBookingModel.
        /// </summary>
        public async Task<List<CancelBookingModel>> GetExportCancelBooking(string portIds, string supplierIds, DateTime syncDateTime)
        {
            return await Task.Run(() =>
            {
                
                SLib.TDData.Core.ITDTransaction tran = DB.BeginTransaction(true);

                try
                {
                    List<CancelBookingModel> results = new List<CancelBookingModel>();

                    DB.ExecuteTDCommand(DB.CreateCommand("ExportCancelBooking_S", String.Empty, tran),
                    (cmd) =>
                    {
                        DB.AddParameterWithValue(cmd, "P_RefPortIds", portIds);
                        DB.AddParameterWithValue(cmd, "P_RefSupplierId", supplierIds);
                        DB.AddParameterWithValue(cmd, "P_SyncDateTime", syncDateTime);
                        
                        results = DB.DbGetList<CancelBookingModel>(cmd);
                    });

                    tran.Commit();

                    return results;
                }
                catch (Exception)
                {
                    tran.Rollback();
                    throw;
                }

            }).ConfigureAwait(false);

        }

        /// <summary>
        /// Writes the booking results first, collecting each internal booking id, and then writes
        /// every sundry against the id captured for its parent. Both loops share one transaction,
        /// so a failure on any row rolls back the whole batch.
        /// </summary>
        public async Task SaveImportBookingResults(List<BookingResultModel> saveBookingResult)
        {

            await Task.Run(() => {

                if (saveBookingResult == null)
                {
                    throw new ArgumentNullException("saveBookingResult is Empty");
                }

                SLib.TDData.Core.ITDCommand cmd = null;
                SLib.TDData.Core.ITDTransaction tran = DB.BeginTransaction();

                try
                {
                    cmd = DB.CreateCommand("ImportBookingResult_U", string.Empty, tran);
                    // The parameters are declared once without values, and SetParameter refills
                    // them for every item, so one prepared command serves the whole list.
                    DB.AddParameter(cmd, "P_ClientReferenceNo", SLib.TDData.Core.DBType.AnsiString);
                    DB.AddParameter(cmd, "P_PriceComputed", SLib.TDData.Core.DBType.Decimal);
                    DB.AddParameter(cmd, "P_DateCompleted", SLib.TDData.Core.DBType.DateTime);
                    DB.AddParameter(cmd, "P_RefUser", SLib.TDData.Core.DBType.Int64);
                    // A single output parameter is reused; its value is read right after each
                    // ExecuteNonQuery, before the next item overwrites it.
                    var internalBookingId = DB.AddParameter(cmd, "P_BookingID", SLib.TDData.Core.DBType.Int64, ParameterDirection.Output);

                    foreach (var item in saveBookingResult)
                    {
                        DB.SetParameter(cmd, "P_ClientReferenceNo", item.ClientReferenceNo);
                        DB.SetParameter(cmd, "P_PriceComputed", item.PriceComputed);
                        DB.SetParameter(cmd, "P_DateCompleted", item.DateCompleted);
                        DB.SetParameter(cmd, "P_RefUser", UserId);
                        cmd.ExecuteNonQuery();
                        // Convert.ToInt64 throws on a DBNull output, which rolls back every row
                        // written so far. A null output becomes 0.
                        item.BookingId = Convert.ToInt64(internalBookingId.Value);
                    }

                    // BOOKING SUNDRIES
                    cmd.Dispose();
                    // The first command is disposed before the variable is reassigned, because the
                    // finally block only disposes whichever command cmd holds at the end.
                    cmd = DB.CreateCommand("ImportBookingSundries_IU", string.Empty, tran);
                    DB.AddParameter(cmd, "P_Description", SLib.TDData.Core.DBType.AnsiString);
                    DB.AddParameter(cmd, "P_Amount", SLib.TDData.Core.DBType.Decimal);
                    DB.AddParameter(cmd, "P_Code", SLib.TDData.Core.DBType.AnsiString);
                    DB.AddParameter(cmd, "P_RefBooking", SLib.TDData.Core.DBType.Int64);
                    DB.AddParameter(cmd, "P_RefUser", SLib.TDData.Core.DBType.Int64);

                    saveBookingResult.ForEach((br) => {
                        // A result whose BookingSundriesList is null makes ForEach throw, which
                        // rolls back the booking rows as well.
                        br.BookingSundriesList.ForEach((bs) => {
                            DB.SetParameter(cmd, "P_Description", bs.Description);
                            DB.SetParameter(cmd, "P_Amount", bs.Amount);
                            DB.SetParameter(cmd, "P_Code", bs.Code);
                            // br.BookingId was set in the first loop; this is why the bookings
                            // must be written before the sundries.
                            DB.SetParameter(cmd, "P_RefBooking", br.BookingId);
                            DB.SetParameter(cmd, "P_RefUser", UserId);
                            cmd.ExecuteNonQuery();

                        });
                    });

                    tran.Commit();
                }
                catch (Exception e)
                {
                    tran.Rollback();
                    SLib.TDData.Core.DBManager.LogCommandError("SaveBookingResult", e, cmd, m_Log);
                    throw;
                }
                finally
                {

                    cmd?.Dispose();
                }

            }).ConfigureAwait(false);
        }
        /// <summary>
        /// Fetches the chauffeur for a booking identified by both BookingId and BookingApiKey.
        /// </summary>
        public async Task<DriverModel> GetDriver(DriverBodyModel driverBodyModel)
        {
            return await Task.Run<DriverModel>(() =>
            {

                SLib.TDData.Core.ITDTransaction tran = DB.BeginTransaction(true);
                try
                {
                    DriverModel driver = new DriverModel();
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_Chauffeur_S", String.Empty, tran),
                    (cmd) =>
                    {

                        DB.AddParameter(cmd, "P_BookingId", SLib.TDData.Core.DBType.Int64).Value = driverBodyModel.BookingId;
                        DB.AddParameter(cmd, "P_BookingApiKey", SLib.TDData.Core.DBType.AnsiString).Value = driverBodyModel.BookingApiKey;
                        // The object from DbGetObject replaces the empty DriverModel created
                        // above, so the returned value is whatever DbGetObject produced.
                        driver = DB.DbGetObject<DriverModel>(cmd);
                    });


                    tran.Commit();
                    return driver;
                }
                catch (Exception)
                {
                    tran.Rollback();
                    throw;
                }

            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the time information for one port through DbGetObject, inside a transaction that
        /// is committed or rolled back like the other queries.
        /// </summary>
        public async Task<TimeInfoModel> GetTimeInfo(TimeInfoByPortBodyModel timeInfoByPortBodyModel)
        {
            return await Task.Run<TimeInfoModel>(() =>
            {

                SLib.TDData.Core.ITDTransaction tran = DB.BeginTransaction(true);
                try
                {
                    TimeInfoModel timeInfo = new TimeInfoModel();
                    DB.ExecuteTDCommand(DB.CreateCommand("BookingAPI_GetTimeInfoByPort_S", String.Empty, tran),
                    (cmd) =>
                    {
                        DB.AddParameter(cmd, "P_PortId", SLib.TDData.Core.DBType.Int64).Value = timeInfoByPortBodyModel.PortId;
                        // Overwrites the default TimeInfoModel; if the callback is never invoked,
                        // the empty instance is returned.
                        timeInfo = DB.DbGetObject<TimeInfoModel>(cmd);
                    });

                    tran.Commit();

                    return timeInfo;
                }
                catch (Exception)
                {
                    tran.Rollback();
                    throw;
                }
                

            }).ConfigureAwait(false);
        }
    }
}
