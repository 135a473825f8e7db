using System;
using System.Collections.Generic;
using System.Globalization;
using TheraMon2Client.Communication.Interfaces.Models;

namespace TheraMon2Client.Communication.Interfaces
{
    /// <summary>
    /// Interface for platform specific TheraMon communication service
    /// </summary>
    public interface ICommunicationService : IDisposable
    {
        #region Connection

        /// <summary>
        /// Create and test HTTP connection 
        /// </summary>
        /// <param name="baseUrl">Base URL of the TheraMon webservice</param>
        /// <param name="authCode">Authentication code for the webservice API</param>
        /// <param name="culture">Culture currently used in the application</param>
        /// <returns>Instance of <see cref="ConnectionResult"/> which determines success and error message when something goes wrong</returns>
        ConnectionResult TestConnection(string baseUrl, string authCode, CultureInfo culture);

        /// <summary>
        /// Build a client connection to the TheraMon webservice
        /// </summary>
        /// <param name="baseUrl">Base URL of the TheraMon webservice</param>
        /// <param name="authCode">Authentication code for the webservice API</param>
        /// <returns>Instance of <see cref="ConnectionResult"/> which determines success and error message when something goes wrong</returns>
        ConnectionResult SetConnection(string baseUrl, string authCode);

        #endregion Connection

        #region Datetime

        /// <summary>
        /// Get the current system date from the server
        /// </summary>
        DateTime GetCurrentSystemDate();

        #endregion Datetime

        #region Tenant

        /// <summary>
        /// Get the ID of the currently used OEM 
        /// </summary>
        string GetOemId();

        /// <summary>
        /// Get the ID of the currently used customer
        /// </summary>
        string GetCustomerId();

        /// <summary>
        /// Get the ID of the currently used tenant
        /// </summary>
        string GetTenantId();

        #endregion Tenant

        #region Chip

        /// <summary>
        /// Retrieve a chip by his serial
        /// </summary>
        /// <param name="serial">Serial of the chip to retrieve</param>
        /// <returns>Instance of <see cref="Chip"/></returns>
        Chip GetChipBySerial(string serial);

        /// <summary>
        /// Create a new chip
        /// </summary>
        /// <param name="serial">Serial of the new chip</param>
        /// <param name="clientId">ID of the selected client</param>
        /// <param name="activationDate">Date of chip activation</param>
        /// <param name="testDate">Date of chip test</param>
        /// <param name="categoryId">ID of the selected chip category</param>
        /// <param name="notes">Notes for the chip</param>
        /// <returns>Instance of <see cref="Chip"/></returns>
        Chip CreateChip(string serial, Guid clientId, DateTime activationDate, DateTime? testDate, Guid categoryId, string notes);

        /// <summary>
        /// Update a chip
        /// </summary>
        /// <param name="chip">Instance of <see cref="Chip"/>, which contains the updated chip data</param>
        /// <returns>True = Success, False = Failed</returns>
        bool UpdateChip(Chip chip);

        /// <summary>
        /// Delete a chip 
        /// </summary>
        /// <param name="serial">Serial of the chip to be deleted</param>
        /// <param name="forceDelete">If true, the chip is deleted entirely. Otherwise only the deleted flag will be set.</param>
        /// <returns>True = Success, False = Failed</returns>
        bool DeleteChip(string serial, bool forceDelete);

        /// <summary>
        /// Check, whether the chip already exists
        /// </summary>
        /// <param name="serial">Serial of the chip to check</param>
        /// <returns>True = Chip already exists, False = Chip doesn't exist</returns>
        bool IsChipRegistered(string serial);

        /// <summary>
        /// Check, whether the chip is locked already or not
        /// </summary>
        /// <param name="serial">Serial of the chip to check</param>
        /// <returns>True = Chip is locked, False = Chip is not locked</returns>
        bool IsChipLocked(string serial);

        /// <summary>
        /// Check, whether the chip is tested already or not
        /// </summary>
        /// <param name="serial">Serial of the chip to check</param>
        /// <returns>True = Chip is tested, False = Chip is not tested yet</returns>
        bool IsChipTested(string serial);

        /// <summary>
        /// Upload the data of a chip
        /// </summary>
        /// <param name="serial">Serial of the chip to upload</param>
        /// <param name="fileName">Name of the chip reader backup file</param>
        /// <returns>True = Success, False = Failed</returns>
        bool UploadChipData(string serial, string fileName);

        /// <summary>
        /// Analyze the data of a chip
        /// </summary>
        /// <param name="serial">Serial of the chip to analyze</param>
        /// <returns>True = Success, False = Failed</returns>
        bool AnalyzeChipData(string serial);

        /// <summary>
        /// Confirm setting of the first pointer when changing the location during type test
        /// </summary>
        /// <param name="serial">Serial of the chip to confirm</param>
        /// <returns>True = Success, False = Failed</returns>
        bool ConfirmFirstPointerSet(string serial);

        /// <summary>
        /// Start or finish the analyze of a chip data set
        /// </summary>
        /// <param name="serial">Serial of the chip to analyze</param>
        /// <returns>Ticks of the test date the server set, which the caller writes to the chip; -1 when the analysis failed</returns>
        long AnalyzeChipDataSetTest(string serial);

        /// <summary>
        /// Log chip 
        /// </summary>
        /// <param name="serial">Serial of the chip</param>
        /// <param name="logInfo">Chip log information</param>
        /// <returns>True = Success, False = Failed</returns>
        bool LogChipInfo(string serial, ChipLogInfo logInfo);

        #endregion Chip

        #region Client

        /// <summary>
        /// Search for patient
        /// </summary>
        /// <param name="pattern">Search pattern</param>
        /// <returns>Collection of <see cref="Client"/>s</returns>
        List<Client> SearchPatients(string pattern);

        #endregion Client

        #region Culture

        /// <summary>
        /// Set the culture used by the communication service
        /// </summary>
        /// <param name="culture">Instance of the culture which should be used in the app</param>
        void SetCulture(CultureInfo culture);

        #endregion Culture
    }
}
