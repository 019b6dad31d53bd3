/*
 * Loads lookup lists for the booking API (credit card types, ports, requests, vehicle types,
 * localities, contact titles, vehicles, countries, flights and facilities) and maps each result
 * row into a model list. Each method follows the same steps on a thread-pool thread started by
 * Task.Run: begin a transaction on DB, create a command for a named database command, read the
 * rows by column name, commit, and return the list. On an exception thrown inside the try block,
 * the transaction is rolled back and the failure is logged through DBManager.LogCommandError with
 * m_Log. The exception is then rethrown unchanged to the awaiting caller. The methods keep no
 * state of their own beyond DB and m_Log, so their calls need no particular order. Three of them
 * pass a single string filter parameter, turning a null argument into string.Empty first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using JalneNia.CustomerBookingAPI.Models;
using JalneNia.DatabaseProvider;
using SLib.Logger;
using SLib.TDData.Core;
using SLib.TDMessage;
using Microsoft.Owin.Security.OAuth;

namespace JalneNia.CustomerBookingAPI.DataProvider
{
    public partial class WebAPIDataProvider : IJalneNiaAPIDataProvider, IJalneNiaAPIAuthRepository
    {
        #region Combos
        /// <summary>
        /// Returns every row of Api_CreditCardType_S as a CreditCardTypeModel, with a DBNull Id
        /// mapped to null and a DBNull Description mapped to string.Empty; the Description argument
        /// is not read by this method.
        /// </summary>
        public async Task<List<CreditCardTypeModel>> GetCreditCardTypeList(string Description = null)
        {
            // Task.Run moves the blocking reader work off the caller's thread, and
            // ConfigureAwait(false) lets the await resume without the captured synchronization
            // context.
            return await Task.Run(() =>
            {
                ITDCommand cmd = null;
                // The transaction is opened before the try block, so an exception from
                // BeginTransaction reaches the caller directly, without the Rollback or logging
                // below.
                ITDTransaction t = DB.BeginTransaction(true);
                try
                {
                    // The column names passed here are the same ones looked up with GetOrdinal
                    // below; if a name is changed in one place, it must also be changed in the
                    // other.
                    cmd = DB.CreateCommand("Api_CreditCardType_S",
                    "Id , Description", t);

                    List<CreditCardTypeModel> oList = new List<CreditCardTypeModel> { };

                    // The using block closes the reader before Commit runs, so the commit does not
                    // happen while the command's results are still being read.
                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        // Ordinals are resolved once, before the loop, so each row is read by
                        // index instead of by name; GetOrdinal throws when the result set has no
                        // column with that name, and that exception then takes the
                        // rollback-and-log path.
                        int IdOrdinal = dr.GetOrdinal("Id");
                        int DescriptionOrdinal = dr.GetOrdinal("Description");

                        // An empty result set skips the loop, so the method returns an empty list,
                        // never null.
                        while (dr.Read())
                        {
                            // Worked example: a row with Id 7 and a NULL Description becomes a
                            // model with id 7 and Description "", while a NULL Id gives id null;
                            // missing numbers become null but missing text becomes an empty
                            // string.
                            oList.Add(new CreditCardTypeModel
                            {
                                id = dr.IsDBNull(IdOrdinal) ? default(long?) : dr.GetInt64(IdOrdinal),
                                Description = dr.IsDBNull(DescriptionOrdinal) ? string.Empty : dr.GetString(DescriptionOrdinal)              
                            });
                        }
                    }
                    // Commit is reached only after every row has been mapped, so a mapping
                    // exception partway through leads to a rollback and no partial list is
                    // returned.
                    t.Commit();
                    return oList;
                }
                catch (Exception ex)
                {
                    // Rollback runs before logging, so the transaction is closed even if the
                    // logging call itself throws.
                    t.Rollback();
                    // cmd is still null here if CreateCommand threw, so the logger can receive a
                    // null command along with the exception.
                    DBManager.LogCommandError("GetCreditCardTypeList", ex, cmd, m_Log);
                    // A bare throw keeps the original stack trace, so the caller sees the database
                    // exception itself and not a wrapper.
                    throw;
                }
                finally
                {
                    // The null check covers the case where CreateCommand failed before cmd was
                    // assigned; the reader is already closed by its own using block.
                    if (cmd != null)
                    {
                        cmd.Dispose();
                    }
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads BookingAPI_Port_S into PortModel items with Id, Description, Code and EtgFlag,
        /// using the same transaction, logging and null rules as the other lookups.
        /// </summary>
        public async Task<List<PortModel>> GetPortList()
        {
            return await Task.Run(() =>
            {
                ITDCommand cmd = null;
                ITDTransaction t = DB.BeginTransaction(true);
                try
                {
                    cmd = DB.CreateCommand("BookingAPI_Port_S",
                    "Id, Description, Code, EtgFlag", t);

                    List<PortModel> oList = new List<PortModel> { };

                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        int IdOrdinal = dr.GetOrdinal("Id");
                        int DescriptionOrdinal = dr.GetOrdinal("Description");
                        int CodeOrdinal = dr.GetOrdinal("Code");
                        int EtgFlagOrdinal = dr.GetOrdinal("EtgFlag");

                        while (dr.Read())
                        {
                            // EtgFlag is read with GetBoolean and no IsDBNull check, unlike the
                            // other columns, so a NULL in that column throws at this point and
                            // sends the call into the catch block.
                            oList.Add(new PortModel
                            {
                                Id = dr.IsDBNull(IdOrdinal) ? default(long?) : dr.GetInt64(IdOrdinal),
                                Description = dr.IsDBNull(DescriptionOrdinal) ? string.Empty : dr.GetString(DescriptionOrdinal),
                                Code = dr.IsDBNull(CodeOrdinal) ? string.Empty : dr.GetString(CodeOrdinal),
                                EtgFlag = dr.GetBoolean(EtgFlagOrdinal)
                            });
                        }
                    }
                    t.Commit();
                    return oList;
                }
                catch (Exception ex)
                {
                    t.Rollback();
                    DBManager.LogCommandError("GetPortList", ex, cmd, m_Log);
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
        /// Reads BookingAPI_Request_S into RequestModel items with Id, Description and Code; a NULL
        /// in a text column becomes string.Empty and a NULL Id becomes null.
        /// </summary>
        public async Task<List<RequestModel>> GetRequestList()
        {
            return await Task.Run(() =>
            {
                ITDCommand cmd = null;
                ITDTransaction t = DB.BeginTransaction(true);
                try
                {
                    cmd = DB.CreateCommand("BookingAPI_Request_S",
                    "Id, Description, Code", t);

                    List<RequestModel> oList = new List<RequestModel> { };

                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        int IdOrdinal = dr.GetOrdinal("Id");
                        int DescriptionOrdinal = dr.GetOrdinal("Description");
                        int CodeOrdinal = dr.GetOrdinal("Code");

                        while (dr.Read())
                        {
                            oList.Add(new RequestModel
                            {
                                Id = dr.IsDBNull(IdOrdinal) ? default(long?) : dr.GetInt64(IdOrdinal),
                                Description = dr.IsDBNull(DescriptionOrdinal) ? string.Empty : dr.GetString(DescriptionOrdinal),
                                Code = dr.IsDBNull(CodeOrdinal) ? string.Empty : dr.GetString(CodeOrdinal)
                            });
                        }
                    }
                    t.Commit();
                    return oList;
                }
                catch (Exception ex)
                {
                    t.Rollback();
                    DBManager.LogCommandError("GetRequestList", ex, cmd, m_Log);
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
        /// Reads BookingAPI_VehicleType_S into VehicleTypeModel items; SeatCapacity is mapped like
        /// Id, so a NULL capacity stays null and is not turned into 0.
        /// </summary>
        public async Task<List<VehicleTypeModel>> GetVehicleTypeList()
        {
            return await Task.Run(() =>
            {
                ITDCommand cmd = null;
                ITDTransaction t = DB.BeginTransaction(true);
                try
                {
                    cmd = DB.CreateCommand("BookingAPI_VehicleType_S",
                    "Id, Description, Code, SeatCapacity", t);

                    List<VehicleTypeModel> oList = new List<VehicleTypeModel> { };

                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        int IdOrdinal = dr.GetOrdinal("Id");
                        int DescriptionOrdinal = dr.GetOrdinal("Description");
                        int CodeOrdinal = dr.GetOrdinal("Code");
                        int SeatCapacityOrdinal = dr.GetOrdinal("SeatCapacity");

                        while (dr.Read())
                        {
                            // Example: a row with Id 3, Code "VAN" and a NULL SeatCapacity gives
                            // Id 3, Code "VAN", an empty Description if that column is NULL, and
                            // SeatCapacity null.
                            oList.Add(new VehicleTypeModel
                            {
                                Id = dr.IsDBNull(IdOrdinal) ? default(long?) : dr.GetInt64(IdOrdinal),
                                Description = dr.IsDBNull(DescriptionOrdinal) ? string.Empty : dr.GetString(DescriptionOrdinal),
                                Code = dr.IsDBNull(CodeOrdinal) ? string.Empty : dr.GetString(CodeOrdinal),
                                SeatCapacity = dr.IsDBNull(SeatCapacityOrdinal) ? default(long?) : dr.GetInt64(SeatCapacityOrdinal)
                            });
                        }
                    }
                    t.Commit();
                    return oList;
                }
                catch (Exception ex)
                {
                    t.Rollback();
                    DBManager.LogCommandError("GetVehicleTypeList", ex, cmd, m_Log);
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
        /// This parameterless overload reads BookingAPI_Locality_S with three columns. A call
        /// written as GetLocalityList() binds to this overload, because C# prefers a candidate that
        /// needs no default arguments. The filtered overload is chosen only when an argument is
        /// passed, including an explicit null of type LocalityBodyModel.
        /// </summary>
        public async Task<List<LocalityModel>> GetLocalityList()
        {
            return await Task.Run(() =>
            {
                ITDCommand cmd = null;
                ITDTransaction t = DB.BeginTransaction(true);
                try
                {
                    cmd = DB.CreateCommand("BookingAPI_Locality_S",
                    "Id, Description, Code", t);

                    List<LocalityModel> oList = new List<LocalityModel> { };

                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        int IdOrdinal = dr.GetOrdinal("Id");
                        int DescriptionOrdinal = dr.GetOrdinal("Description");
                        int CodeOrdinal = dr.GetOrdinal("Code");

                        while (dr.Read())
                        {
                            oList.Add(new LocalityModel
                            {
                                Id = dr.IsDBNull(IdOrdinal) ? default(long?) : dr.GetInt64(IdOrdinal),
                                Description = dr.IsDBNull(DescriptionOrdinal) ? string.Empty : dr.GetString(DescriptionOrdinal),
                                Code = dr.IsDBNull(CodeOrdinal) ? string.Empty : dr.GetString(CodeOrdinal)
                            });
                        }
                    }
                    t.Commit();
                    return oList;
                }
                catch (Exception ex)
                {
                    t.Rollback();
                    DBManager.LogCommandError("GetLocalityList", ex, cmd, m_Log);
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
        /// Reads BookingAPI_ContactTitle_S into ContactTitleModel items with Id, Code and
        /// Description, using the same NULL mapping and error handling as the other lookups.
        /// </summary>
        public async Task<List<ContactTitleModel>> GetContactTitleList()
        {
            return await Task.Run(() =>
            {
                ITDCommand cmd = null;
                ITDTransaction t = DB.BeginTransaction(true);
                try
                {
                    cmd = DB.CreateCommand("BookingAPI_ContactTitle_S",
                    "Id, Code, Description", t);

                    List<ContactTitleModel> oList = new List<ContactTitleModel> { };

                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        int IdOrdinal = dr.GetOrdinal("Id");
                        int CodeOrdinal = dr.GetOrdinal("Code");
                        int DescriptionOrdinal = dr.GetOrdinal("Description");

                        while (dr.Read())
                        {
                            oList.Add(new ContactTitleModel
                            {
                                Id = dr.IsDBNull(IdOrdinal) ? default(long?) : dr.GetInt64(IdOrdinal),
                                Code = dr.IsDBNull(CodeOrdinal) ? string.Empty : dr.GetString(CodeOrdinal),
                                Description = dr.IsDBNull(DescriptionOrdinal) ? string.Empty : dr.GetString(DescriptionOrdinal)
                            });
                        }
                    }
                    t.Commit();
                    return oList;
                }
                catch (Exception ex)
                {
                    t.Rollback();
                    DBManager.LogCommandError("GetContactTitleList", ex, cmd, m_Log);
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
        /// Reads BookingAPI_Vehicle_S, passing vehicleType as its only parameter, and returns Id
        /// and Code for each row.
        /// </summary>
        public async Task<List<VehicleModel>> GetVehicleList(string vehicleType = null)
        {
            return await Task.Run(() =>
            {
                ITDCommand cmd = null;
                ITDTransaction t = DB.BeginTransaction(true);
                try
                {
                    cmd = DB.CreateCommand("BookingAPI_Vehicle_S", "Id, Code", t);
                    // The parameter is added after CreateCommand and before ExecuteReader, since
                    // it has to be attached to cmd before the command runs; a null vehicleType is
                    // sent as string.Empty, so the parameter always carries a value.
                    DB.AddParameterWithValue(cmd, "P_VehicleTypeFilter", vehicleType ?? string.Empty);

                    List<VehicleModel> oList = new List<VehicleModel> { };

                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        int IdOrdinal = dr.GetOrdinal("Id");
                        int CodeOrdinal = dr.GetOrdinal("Code");

                        while (dr.Read())
                        {
                            oList.Add(new VehicleModel
                            {
                                Id = dr.IsDBNull(IdOrdinal) ? default(long?) : dr.GetInt64(IdOrdinal),
                                Code = dr.IsDBNull(CodeOrdinal) ? string.Empty : dr.GetString(CodeOrdinal)
                            });
                        }
                    }
                    t.Commit();
                    return oList;
                }
                catch (Exception ex)
                {
                    t.Rollback();
                    DBManager.LogCommandError("GetVehicleList", ex, cmd, m_Log);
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
        /// Reads BookingAPI_Country_S into CountryModel items with Id, Code and Description; a NULL
        /// Id becomes null and NULL text becomes string.Empty.
        /// </summary>
        public async Task<List<CountryModel>> GetCountryList()
        {
            return await Task.Run(() =>
            {
                ITDCommand cmd = null;
                ITDTransaction t = DB.BeginTransaction(true);
                try
                {
                    cmd = DB.CreateCommand("BookingAPI_Country_S", "Id, Code, Description", t);

                    List<CountryModel> oList = new List<CountryModel> { };

                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        int IdOrdinal = dr.GetOrdinal("Id");
                        int CodeOrdinal = dr.GetOrdinal("Code");
                        int DescriptionOrdinal = dr.GetOrdinal("Description");

                        while (dr.Read())
                        {
                            oList.Add(new CountryModel
                            {
                                Id = dr.IsDBNull(IdOrdinal) ? default(long?) : dr.GetInt64(IdOrdinal),
                                Code = dr.IsDBNull(CodeOrdinal) ? string.Empty : dr.GetString(CodeOrdinal),
                                Description = dr.IsDBNull(DescriptionOrdinal) ? string.Empty : dr.GetString(DescriptionOrdinal)
                            });
                        }
                    }
                    t.Commit();
                    return oList;
                }
                catch (Exception ex)
                {
                    t.Rollback();
                    DBManager.LogCommandError("GetCountryList", ex, cmd, m_Log);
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
        #endregion
        #region Combos with Filter

        /// <summary>
        /// Reads BookingAPINew_Flight_S, filtered by the port taken from flightBodyModel, and maps
        /// nine columns per row, three of them nullable longs (Id, FacilityId, RefSuburb) and six
        /// of them strings.
        /// </summary>
        public async Task<List<FlightModel>> GetFlightList(FlightBodyModel flightBodyModel = null)
        {
            return await Task.Run(() =>
            {
                ITDCommand cmd = null;
                ITDTransaction t = DB.BeginTransaction(true);
                try
                {
                    cmd = DB.CreateCommand("BookingAPINew_Flight_S", "Id, FlightNo, Instruction, FacilityId, FacilityCode, FacilityDescription, AddressDescription, " +
                        " AddressLine, RefSuburb", t);
                    // Both a null flightBodyModel and a null Port are sent as string.Empty,
                    // because the ?. operator yields null in either case before ?? applies.
                    DB.AddParameterWithValue(cmd, "P_PortDescriptionFilter", flightBodyModel?.Port ?? string.Empty);

                    List<FlightModel> oList = new List<FlightModel> { };

                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        // The ordinals are looked up by name, so their order here may differ from
                        // the order of the column list given to CreateCommand without changing the
                        // result.
                        int IdOrdinal = dr.GetOrdinal("Id");
                        int FlightNoOrdinal = dr.GetOrdinal("FlightNo");
                        int InstructionOrdinal = dr.GetOrdinal("Instruction");
                        int FacilityIdOrdinal = dr.GetOrdinal("FacilityId");
                        int AddressDescriptionOrdinal = dr.GetOrdinal("AddressDescription");
                        int FacilityCodeOrdinal = dr.GetOrdinal("FacilityCode");
                        int FacilityDescriptionOrdinal = dr.GetOrdinal("FacilityDescription");
                        int AddressLineOrdinal = dr.GetOrdinal("AddressLine");
                        int RefSuburbOrdinal = dr.GetOrdinal("RefSuburb");

                        while (dr.Read())
                        {
                            oList.Add(new FlightModel
                            {
                                Id = dr.IsDBNull(IdOrdinal) ? default(long?) : dr.GetInt64(IdOrdinal),
                                FlightNo = dr.IsDBNull(FlightNoOrdinal) ? string.Empty : dr.GetString(FlightNoOrdinal),
                                Instruction = dr.IsDBNull(InstructionOrdinal) ? string.Empty : dr.GetString(InstructionOrdinal),
                                FacilityId = dr.IsDBNull(FacilityIdOrdinal) ? default(long?) : dr.GetInt64(FacilityIdOrdinal),
                                AddressDescription = dr.IsDBNull(AddressDescriptionOrdinal) ? string.Empty : dr.GetString(AddressDescriptionOrdinal),
                                FacilityCode = dr.IsDBNull(FacilityCodeOrdinal) ? string.Empty : dr.GetString(FacilityCodeOrdinal),
                                FacilityDescription = dr.IsDBNull(FacilityDescriptionOrdinal) ? string.Empty : dr.GetString(FacilityDescriptionOrdinal),
                                AddressLine = dr.IsDBNull(AddressLineOrdinal) ? string.Empty : dr.GetString(AddressLineOrdinal),
                                RefSuburb = dr.IsDBNull(RefSuburbOrdinal) ? default(long?) : dr.GetInt64(RefSuburbOrdinal)
                            });
                        }
                    }
                    t.Commit();
                    return oList;
                }
                catch (Exception ex)
                {
                    t.Rollback();
                    DBManager.LogCommandError("GetFlightList", ex, cmd, m_Log);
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
        /// Reads BookingAPINew_Facility_S, a different command from the parameterless overload, and
        /// also fills AddressDescription, AddressLine and Instruction on each LocalityModel; in the
        /// models from the other overload, the fields it does not set keep their defaults.
        /// </summary>
        public async Task<List<LocalityModel>> GetLocalityList(LocalityBodyModel localityBodyModel = null)
        {
            return await Task.Run(() =>
            {
                ITDCommand cmd = null;
                ITDTransaction t = DB.BeginTransaction(true);
                try
                {
                    cmd = DB.CreateCommand("BookingAPINew_Facility_S", "Id, Code, Description, AddressDescription, AddressLine, Instruction", t);
                    // As in GetFlightList, a null localityBodyModel or a null Port is sent as
                    // string.Empty.
                    DB.AddParameterWithValue(cmd, "P_PortDescriptionFilter", localityBodyModel?.Port ?? string.Empty);

                    List<LocalityModel> oList = new List<LocalityModel> { };

                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        int IdOrdinal = dr.GetOrdinal("Id");
                        int CodeOrdinal = dr.GetOrdinal("Code");
                        int DescriptionOrdinal = dr.GetOrdinal("Description");
                        int AddressDescriptionOrdinal = dr.GetOrdinal("AddressDescription");
                        int AddressLineOrdinal = dr.GetOrdinal("AddressLine");
                        int InstructionOrdinal = dr.GetOrdinal("Instruction");


                        while (dr.Read())
                        {
                            oList.Add(new LocalityModel
                            {
                                Id = dr.IsDBNull(IdOrdinal) ? default(long?) : dr.GetInt64(IdOrdinal),
                                Code = dr.IsDBNull(CodeOrdinal) ? string.Empty : dr.GetString(CodeOrdinal),
                                Description = dr.IsDBNull(DescriptionOrdinal) ? string.Empty : dr.GetString(DescriptionOrdinal),
                                AddressDescription = dr.IsDBNull(AddressDescriptionOrdinal) ? string.Empty : dr.GetString(AddressDescriptionOrdinal),
                                AddressLine = dr.IsDBNull(AddressLineOrdinal) ? string.Empty : dr.GetString(AddressLineOrdinal),
                                Instruction = dr.IsDBNull(InstructionOrdinal) ? string.Empty : dr.GetString(InstructionOrdinal)
                            });
                        }
                    }
                    t.Commit();
                    return oList;
                }
                catch (Exception ex)
                {
                    t.Rollback();
                    // This overload logs under the same name as the parameterless GetLocalityList,
                    // so the label alone does not show which of the two failed; the cmd passed
                    // with it differs between them.
                    DBManager.LogCommandError("GetLocalityList", ex, cmd, m_Log);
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
        #endregion
    }
}
