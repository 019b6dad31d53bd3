/*
 * Reads and updates booking and vehicle data for a port by running named stored procedures through
 * the shared DB helper, each inside its own transaction. Every public method moves its blocking
 * database work onto the thread pool with Task.Run, builds a command on the transaction, binds
 * parameters, and then either executes it or maps the reader rows into a model list. The
 * transaction is committed only after all reads or writes finish. Any exception rolls the
 * transaction back and is rethrown unchanged. GetOtherBookings issues one query for a page of
 * bookings, then six detail queries per booking, all on the same transaction.
 */
#region IMPORTS
using SLib.Logger;
using SLib.TDData.Core;
using System;
using JalneNia.CustomerBookingAPI.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using JalneNia.CommonClasses;
using JalneNia.MessageClasses;

#endregion

namespace JalneNia.CustomerBookingAPI.DataProvider
{
    public partial class WebAPIDataProvider : IJalneNiaAPIDataProvider, IJalneNiaAPIAuthRepository
    {
        #region IMPLEMENTATIONS OF IJalneNiaAPIDataProvider
        #region PUBLIC METHODS
        /// <summary>
        /// Writes a new pickup time for one booking, passing its id, number and API key, and
        /// records this provider's UserId as the acting user.
        /// </summary>
        public async Task UpdateBookingPickupTime(BookingPickupTimeModel bookingPickupTimeModel)
        {
            // Task.Run moves the blocking database calls onto a thread pool thread.
            // ConfigureAwait(false) lets the continuation resume without the caller's
            // synchronization context.
            await Task.Run(() =>
            {
                // cmd starts as null so the finally block disposes it only when CreateCommand
                // succeeded; the ?. operator skips disposal if creation threw.
                ITDCommand cmd = null;
                // The transaction is opened before the try so that the catch block always has a
                // transaction to roll back.
                ITDTransaction transaction = DB.BeginTransaction(false);
                try
                {
                    cmd = DB.CreateCommand("CustomerAPI_BookingPickupTime_U", string.Empty, transaction);
                    DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = bookingPickupTimeModel.BookingId;
                    DB.AddParameter(cmd, "P_BookingNumber", DBType.String).Value = bookingPickupTimeModel.BookingNumber;
                    DB.AddParameter(cmd, "P_PickupTime", DBType.DateTime).Value = bookingPickupTimeModel.PickupTime;
                    DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = bookingPickupTimeModel.BookingApiKey;
                    DB.AddParameter(cmd, "P_RefUser", DBType.Int64).Value = UserId;
                    // P_Result is an output parameter that the procedure fills in; its value can
                    // only be read after ExecuteNonQuery returns.
                    IDbDataParameter rstParam = DB.AddParameter(cmd, "P_Result", DBType.Int64, ParameterDirection.Output);
                    cmd.ExecuteNonQuery();
                    // Convert.ToInt32 throws if the procedure leaves P_Result as DBNull or sets a
                    // value outside the Int32 range. Either failure sends control to the catch
                    // block, which rolls back the update.
                    int result = Convert.ToInt32(rstParam.Value);

                    // The commit comes after the output value has been read, so a failing
                    // conversion never leaves a committed change behind.
                    transaction.Commit();
                    return result;
                }
                catch (Exception e)
                {
                    // Rollback runs first, then the error is logged together with the failing
                    // command. The bare throw rethrows the original exception with its stack trace
                    // intact.
                    transaction.Rollback();
                    DBManager.LogCommandError("UpdateBookingPickupTime", e, cmd, m_Log);
                    throw;
                }
                finally
                {
                    cmd?.Dispose();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the vehicle types offered at the given port. If the port has no rows, the result
        /// is an empty list, never null.
        /// </summary>
        public async Task<List<VehicleTypeByPortModel>> GetVehicleTypeByPortList(long portId)
        {
            return await Task.Run(() =>
            {
                ITDCommand cmd = null;
                ITDTransaction transaction = DB.BeginTransaction(true);
                try
                {
                    // The column list given to CreateCommand names the same four columns that
                    // GetOrdinal resolves below.
                    cmd = DB.CreateCommand("CustomerAPI_VehicleTypeByPort_S", "Id, Description, Code, SeatCapacity", transaction);
                    DB.AddParameterWithValue(cmd, "P_PortId", portId);
                    var list = new List<VehicleTypeByPortModel>();
                    using (IDataReader rdr = cmd.ExecuteReader())
                    {
                        // Column positions are looked up once per result set rather than once per
                        // row. If a column is missing, GetOrdinal fails, and that failure is
                        // logged and rolled back like any other.
                        int iId = rdr.GetOrdinal("Id");
                        int iDescription = rdr.GetOrdinal("Description");
                        int iCode = rdr.GetOrdinal("Code");
                        int iSeatCapacity = rdr.GetOrdinal("SeatCapacity");

                        // Each row becomes one model. NULL text columns map to string.Empty, while
                        // NULL numbers stay null: a row (7, NULL, "SED", NULL) yields Id 7,
                        // Description "", Code "SED" and SeatCapacity null.
                        while (rdr.Read())
                        {
                            list.Add(new VehicleTypeByPortModel
                            {
                                Id = rdr.IsDBNull(iId) ? (long?)null : rdr.GetInt64(iId),
                                Description = rdr.IsDBNull(iDescription) ? string.Empty : rdr.GetString(iDescription),
                                Code = rdr.IsDBNull(iCode) ? string.Empty : rdr.GetString(iCode),
                                SeatCapacity = rdr.IsDBNull(iSeatCapacity) ? (long?)null : rdr.GetInt64(iSeatCapacity)
                            });
                        }
                    }
                    // The reader is disposed at the end of the using block, so the commit runs
                    // only after every row has been read.
                    transaction.Commit();
                    return list;
                }
                catch (Exception e)
                {
                    transaction.Rollback();
                    DBManager.LogCommandError("GetVehicleTypeByPortList", e, cmd, m_Log);
                    throw;
                }
                finally
                {
                    cmd?.Dispose();
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Lists the available vehicles at a port. Unlike GetVehicleTypeByPortList, this method
        /// does not log failures, so errors reach the caller unlogged.
        /// </summary>
        public async Task<List<AvailableVehiclesByPort>> GetAvailableVehicles(PortBodyModel portBodyModel)
        {
            return await Task.Run(() =>
            {
                ITDTransaction transaction = DB.BeginTransaction(true);
                try
                {
                    // cmd is declared inside the try, so it is not reachable from a catch or
                    // finally block; the using below disposes it.
                    var cmd = DB.CreateCommand("CustomerAPI_AvailableVehiclesByPort_S", "VehicleId, RegoNumber, Code, VehicleType, Colour, Make, Model", transaction);
                    // PortId is the only field of the request body that this method reads.
                    DB.AddParameterWithValue(cmd, "P_PortId", portBodyModel.PortId);
                    var list = new List<AvailableVehiclesByPort>();
                    // The reader is disposed first, then the command, and both are disposed before
                    // the Commit below.
                    using (cmd)
                    using (IDataReader rdr = cmd.ExecuteReader())
                    {
                        int iVehicleId = rdr.GetOrdinal("VehicleId");
                        int iRegoNumber = rdr.GetOrdinal("RegoNumber");
                        int iCode = rdr.GetOrdinal("Code");
                        int iVehicleType = rdr.GetOrdinal("VehicleType");
                        int iColour = rdr.GetOrdinal("Colour");
                        int iMake = rdr.GetOrdinal("Make");
                        int iModel = rdr.GetOrdinal("Model");
                        // Text columns fall back to string.Empty on NULL, so only VehicleId can
                        // come back null. A row with a NULL Colour is still returned, with Colour
                        // set to "".
                        while (rdr.Read())
                        {
                            list.Add(new AvailableVehiclesByPort
                            {
                                VehicleId = rdr.IsDBNull(iVehicleId) ? (long?)null : rdr.GetInt64(iVehicleId),
                                RegoNumber = rdr.IsDBNull(iRegoNumber) ? string.Empty : rdr.GetString(iRegoNumber),
                                Code = rdr.IsDBNull(iCode) ? string.Empty : rdr.GetString(iCode),
                                VehicleType = rdr.IsDBNull(iVehicleType) ? string.Empty : rdr.GetString(iVehicleType),
                                Colour = rdr.IsDBNull(iColour) ? string.Empty : rdr.GetString(iColour),
                                Make = rdr.IsDBNull(iMake) ? string.Empty : rdr.GetString(iMake),
                                Model = rdr.IsDBNull(iModel) ? string.Empty : rdr.GetString(iModel)
                            });
                        }
                    }
                    // By this point the using blocks have closed the reader and the command, so
                    // only the transaction is still open when it is committed.
                    transaction.Commit();
                    return list;
                }
                catch (Exception)
                {
                    // Any failure, including a missing column, is rolled back here; the bare throw
                    // keeps the original stack trace.
                    transaction.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Lists the rows returned by the next-booking procedure for a port, mapped as they come.
        /// Which bookings qualify, and in what order, is decided by the procedure.
        /// </summary>
        public async Task<List<NextBooking>> GetNextBookings(PortBodyModel portBodyModel)
        {
            return await Task.Run(() =>
            {
                ITDTransaction transaction = DB.BeginTransaction(true);
                try
                {
                    // Eight columns are requested. BookingDate, PickupTime and PortDateTime map to
                    // nullable DateTime, so a NULL pickup time comes back as null rather than a
                    // default date.
                    var cmd = DB.CreateCommand("CustomerAPI_NextBookingForVehicle_S", "BookingId, BookingNumber, BookingDate, PickupTime, RefVehicle, RefBookingStatus, ClientSensitivityLevel, PortDateTime", transaction);
                    DB.AddParameterWithValue(cmd, "P_PortId", portBodyModel.PortId);
                    var list = new List<NextBooking>();
                    using (cmd)
                    using (IDataReader rdr = cmd.ExecuteReader())
                    {
                        int iBookingId = rdr.GetOrdinal("BookingId");
                        int iBookingNumber = rdr.GetOrdinal("BookingNumber");
                        int iBookingDate = rdr.GetOrdinal("BookingDate");
                        int iPickupTime = rdr.GetOrdinal("PickupTime");
                        int iRefVehicle = rdr.GetOrdinal("RefVehicle");
                        int iRefBookingStatus = rdr.GetOrdinal("RefBookingStatus");
                        int iClientSensitivityLevel = rdr.GetOrdinal("ClientSensitivityLevel");
                        int iPortDateTime = rdr.GetOrdinal("PortDateTime");
                        // The mapping follows the same rule as the other readers: NULL strings
                        // become "", and NULL numbers and dates become null.
                        while (rdr.Read())
                        {
                            list.Add(new NextBooking()
                            {
                                BookingId = rdr.IsDBNull(iBookingId) ? (long?)null : rdr.GetInt64(iBookingId),
                                BookingNumber = rdr.IsDBNull(iBookingNumber) ? string.Empty : rdr.GetString(iBookingNumber),
                                BookingDate = rdr.IsDBNull(iBookingDate) ? (DateTime?)null : rdr.GetDateTime(iBookingDate),
                                PickupTime = rdr.IsDBNull(iPickupTime) ? (DateTime?)null : rdr.GetDateTime(iPickupTime),
                                RefVehicle = rdr.IsDBNull(iRefVehicle) ? (long?)null : rdr.GetInt64(iRefVehicle),
                                RefBookingStatus = rdr.IsDBNull(iRefBookingStatus) ? (long?)null : rdr.GetInt64(iRefBookingStatus),
                                ClientSensitivityLevel = rdr.IsDBNull(iClientSensitivityLevel) ? (long?)null : rdr.GetInt64(iClientSensitivityLevel),
                                PortDateTime = rdr.IsDBNull(iPortDateTime) ? (DateTime?)null : rdr.GetDateTime(iPortDateTime)
                            });
                        }
                    }
                    // The commit runs after the reader has closed. The list may be empty, but it
                    // is never null.
                    transaction.Commit();
                    return list;
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns each vehicle at the port with its last known position, speed and chauffeur ids.
        /// </summary>
        public async Task<List<VehiclesByPortModel>> GetVehiclesByPort(PortBodyModel portBodyModel)
        {
            return await Task.Run(() =>
            {
                ITDTransaction transaction = DB.BeginTransaction(true);
                try
                {
                    // Unlike GetAvailableVehicles, this query selects no vehicle id column, so
                    // rows carry only RegoNumber and Code as identifiers.
                    var cmd = DB.CreateCommand("CustomerAPI_VehiclesByPort_S", "RegoNumber, Code, VehicleType, Colour, Make, Model, Longitude, Latitude, Speed, LastLocationUpdate, ChauffeurId, ChauffeurStatusId", transaction);
                    DB.AddParameterWithValue(cmd, "P_PortId", portBodyModel.PortId);
                    var list = new List<VehiclesByPortModel>();
                    using (cmd)
                    using (IDataReader rdr = cmd.ExecuteReader())
                    {
                        int iRegoNumber = rdr.GetOrdinal("RegoNumber");
                        int iCode = rdr.GetOrdinal("Code");
                        int iVehicleType = rdr.GetOrdinal("VehicleType");
                        int iColour = rdr.GetOrdinal("Colour");
                        int iMake = rdr.GetOrdinal("Make");
                        int iModel = rdr.GetOrdinal("Model");
                        int iLongitude = rdr.GetOrdinal("Longitude");
                        int iLatitude = rdr.GetOrdinal("Latitude");
                        int iSpeed = rdr.GetOrdinal("Speed");
                        int iLastLocationUpdate = rdr.GetOrdinal("LastLocationUpdate");
                        int iChauffeurId = rdr.GetOrdinal("ChauffeurId");
                        int iChauffeurStatusId = rdr.GetOrdinal("ChauffeurStatusId");
                        // Longitude, Latitude and Speed are read with GetDouble and stay null when
                        // the column is NULL. A vehicle with no recorded position therefore has
                        // null coordinates rather than 0,0.
                        while (rdr.Read())
                        {
                            list.Add(new VehiclesByPortModel()
                            {
                                RegoNumber = rdr.IsDBNull(iRegoNumber) ? string.Empty : rdr.GetString(iRegoNumber),
                                Code = rdr.IsDBNull(iCode) ? string.Empty : rdr.GetString(iCode),
                                VehicleType = rdr.IsDBNull(iVehicleType) ? string.Empty : rdr.GetString(iVehicleType),
                                Colour = rdr.IsDBNull(iColour) ? string.Empty : rdr.GetString(iColour),
                                Make = rdr.IsDBNull(iMake) ? string.Empty : rdr.GetString(iMake),
                                Model = rdr.IsDBNull(iModel) ? string.Empty : rdr.GetString(iModel),
                                Longitude = rdr.IsDBNull(iLongitude) ? (double?)null : rdr.GetDouble(iLongitude),
                                Latitude = rdr.IsDBNull(iLatitude) ? (double?)null : rdr.GetDouble(iLatitude),
                                Speed = rdr.IsDBNull(iSpeed) ? (double?)null : rdr.GetDouble(iSpeed),
                                LastLocationUpdate = rdr.IsDBNull(iLastLocationUpdate) ? (DateTime?)null : rdr.GetDateTime(iLastLocationUpdate),
                                ChauffeurId = rdr.IsDBNull(iChauffeurId) ? (long?)null : rdr.GetInt64(iChauffeurId),
                                ChauffeurStatusId = rdr.IsDBNull(iChauffeurStatusId) ? (long?)null : rdr.GetInt64(iChauffeurStatusId)
                            });
                        }
                    }
                    // The commit runs only after every vehicle row has been mapped.
                    transaction.Commit();
                    return list;
                }
                catch (Exception)
                {
                    transaction.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Loads a page of bookings that match the contact and filter fields, then fills in each
        /// booking's client, discount, points, passengers, requests and sundries. All queries share
        /// one transaction, so a failure in any detail lookup rolls back and discards the whole
        /// result.
        /// </summary>
        public async Task<List<BookingModel>> GetOtherBookings(OtherBookingsBodyModel otherBookingsBodyModel)
        {
            return await Task.Run(() =>
            {
                ITDTransaction transaction = DB.BeginTransaction(true);
                try
                {

                    // The list starts empty, but the callback below replaces it with whatever
                    // DbGetList returns.
                    List<BookingModel> results = new List<BookingModel>();
                    DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_OtherBookings_S", string.Empty, transaction),
                        (cmd) =>
                        {
                            DB.AddParameter(cmd, "P_BookingDates", DBType.String).Value = otherBookingsBodyModel.BookingDates;
                            // P_ContactId takes UserId from the request body, not the provider's
                            // own UserId that UpdateBookingPickupTime uses.
                            DB.AddParameter(cmd, "P_ContactId", DBType.Int64).Value = otherBookingsBodyModel.UserId;
                            // NoOfBookings and Page are passed straight through, so paging is
                            // carried out by the procedure.
                            DB.AddParameter(cmd, "P_NoOfBookings", DBType.Int32).Value = otherBookingsBodyModel.NoOfBookings;
                            DB.AddParameter(cmd, "P_Page", DBType.Int32).Value = otherBookingsBodyModel.Page;
                            DB.AddParameter(cmd, "P_BookingApiKey", DBType.String).Value = otherBookingsBodyModel.BookingApiKey;
                            DB.AddParameter(cmd, "P_Firstname", DBType.String).Value = otherBookingsBodyModel.Firstname;
                            DB.AddParameter(cmd, "P_Surname", DBType.String).Value = otherBookingsBodyModel.Surname;
                            DB.AddParameter(cmd, "P_PhoneNumber", DBType.String).Value = otherBookingsBodyModel.PhoneNumber;
                            DB.AddParameter(cmd, "P_Email", DBType.String).Value = otherBookingsBodyModel.Email;
                            cmd.ExecuteNonQuery();
                            // results is reassigned inside the callback, so after ExecuteTDCommand
                            // returns it holds the list that DbGetList produced.
                            results = DB.DbGetList<BookingModel>(cmd);
                        });

                    // When results is null, no detail queries run, and null is returned after the
                    // commit.
                    if (results != null)
                    {
                        // Each booking triggers six more commands, so a page of 10 bookings runs 1
                        // + 6 × 10 = 61 commands inside the one transaction.
                        foreach (var result in results)
                        {
                            // The client is looked up by the booking's RefClient and bound as
                            // P_Id, while every other detail lookup uses the booking's own Id.
                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_Client_S", string.Empty, transaction),
                            (cmd) =>
                            {
                                DB.AddParameter(cmd, "P_Id", DBType.Int64).Value = result.RefClient;
                                result.Client = DB.DbGetObject<ClientModel>(cmd);
                            });

                            // The discount is a single object per booking, taken from DbGetObject
                            // rather than a list.
                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingDiscount_S", string.Empty, transaction),
                            (cmd) =>
                            {
                                DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = result.Id;
                                result.Discount = DB.DbGetObject<DiscountModel>(cmd);
                            });

                            // Points, passengers, requests and sundries are lists keyed by booking
                            // id. The points query binds it as P_BookingId; the other three bind
                            // it as P_RefBooking.
                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingPoint_S", string.Empty, transaction),
                            (cmd) =>
                            {
                                DB.AddParameter(cmd, "P_BookingId", DBType.Int64).Value = result.Id;
                                result.BookingPointList = DB.DbGetList<BookingPointModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingPassenger_S", string.Empty, transaction),
                            (cmd) =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;
                                result.BookingPassengerList = DB.DbGetList<BookingPassengerModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingRequest_S", string.Empty, transaction),
                            (cmd) =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;
                                result.BookingRequestList = DB.DbGetList<BookingRequestModel>(cmd);
                            });

                            DB.ExecuteTDCommand(DB.CreateCommand("CustomerAPI_BookingSundry_S", string.Empty, transaction),
                            (cmd) =>
                            {
                                DB.AddParameter(cmd, "P_RefBooking", DBType.Int64).Value = result.Id;
                                result.BookingSundryList = DB.DbGetList<BookingSundryListModel>(cmd);
                            });

                        }
                    }
                    // The commit comes only after every booking in the page has had its details
                    // filled in.
                    transaction.Commit();
                    return results;
                }
                catch (Exception)
                {
                    // Any failed command, whether the page query or a detail lookup, lands here.
                    // The transaction is rolled back and the exception is rethrown without
                    // logging.
                    transaction.Rollback();
                    throw;
                }
            }).ConfigureAwait(false);
        }
        #endregion // PUBLIC METHODS
        #endregion // IMPLEMENTATIONS OF IJalneNiaAPIDataProvider
    }

}
