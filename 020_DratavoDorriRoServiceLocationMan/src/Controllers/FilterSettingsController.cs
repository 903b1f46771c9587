/*
 * Exposes the single stored filter-settings record over HTTP at the filtersettings route. A GET
 * returns the record as the injected repository reads it. A PATCH loads the current record, merges
 * the request's values into it and writes it back. Both endpoints require an authenticated caller
 * and an active license through the class attributes. The repository is the only per-instance
 * state, and a static log4net logger records the entry and exit of each request.
 */
using System;
using System.Collections.Generic;
using log4net;
using System.Net;
using log4net.Core;
using Dratavo.DorriRo.Framework.Core;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.RestApi.Controllers;
using Dratavo.DorriRo.Service.LocationManager.Api.Models;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Microsoft.AspNetCore.Authorization;
using Dratavo.DorriRo.LocationService.Database.Access.Settings;

namespace Dratavo.DorriRo.Service.LocationManager.Api.Controllers
{
    /// <summary>
    /// The Filter Settings controller.
    /// </summary>
    [Authorize]
    [Route("filtersettings")]
    [LicenseAuthorize(LicenseStatus.Active)]
    public sealed class FilterSettingsController : BasicController
    {
        /// <summary>
        /// The repo of Filter Settings.
        /// </summary>
        private readonly IFilterSettingsRepository _filterSettingsRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterSettingsController"/> class.
        /// </summary>
        /// <param name="filterSettingsRepository">The Filter Settings Repository.</param>
        public FilterSettingsController(IFilterSettingsRepository filterSettingsRepository)
        {
            // Stores the repository as given with no null check, so a null repository only fails
            // when the first request calls into it.
            _filterSettingsRepository = filterSettingsRepository;
        }

        /// <summary>
        /// Gets the Filter Settings from the database.
        /// </summary>
        /// <param name="cancellationToken">To cancel the call to get the Filter Settings.</param>
        /// <returns>Returns the filter Settings.</returns>
        [HttpGet]
        [Route("")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterSettingsModel>> Get(CancellationToken cancellationToken)
        {
            // TraceBegin here and TraceEnd in the finally block bracket the repository call, so
            // the end marker is logged even when the call throws or is cancelled.
            Log.TraceBegin();
            try
            {
                // Whatever the repository returns is passed straight to Ok without any check.
                FilterSettingsModel filterSettings = await _filterSettingsRepository.GetFilterSettings(cancellationToken);
                return Ok(filterSettings);
            }
            finally
            {
                Log.TraceEnd();
            }
        }

        /// <summary>
        /// Updates the Filter Settings.
        /// </summary>
        /// <param name="properties">The properties that need to be updated.</param>
        /// <param name="cancellationToken">To cancel the call to the Update Filter Settings.</param>
        /// <returns>Returns the updated filter Settings.</returns>
        [HttpPatch]
        [Route("")]
        [ProducesResponseType(StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status422UnprocessableEntity)]
        [ProducesResponseType(StatusCodes.Status500InternalServerError)]
        public async Task<ActionResult<FilterSettingsModel>> Update([FromBody] FilterSettingsToBeModified properties, CancellationToken cancellationToken)
        {
            // A missing body leaves properties null. That case returns 400 with a message key
            // before TraceBegin, so no trace pair is logged for it.
            if (properties == null)
            {
                Log.Error("Filter properties are null");
                return ControllerExceptionsTranslator.StatusCodeResult(HttpStatusCode.BadRequest, "ls_FilterSettings_Update_NullProperties");
            }

            Log.TraceBegin();
            try
            {
                // The update is a read-modify-write: the stored record is loaded first so that
                // fields the request leaves out keep their stored values.
                FilterSettingsModel filterSettings = await _filterSettingsRepository.GetFilterSettings(cancellationToken);
                // A null ViewUnmanagedDevices in the request means leave it as is, so the stored
                // value is kept.
                filterSettings.ViewUnmanagedDevices = properties.ViewUnmanagedDevices ?? filterSettings.ViewUnmanagedDevices;
                // Saving unmanaged-device data is only allowed while those devices are viewed, so
                // a false view flag forces this to false. E.g. stored view true, request view null
                // and save true gives view true, save true. Request view false with save true
                // gives save false. Unlike the view flag, the request's save flag always replaces
                // the stored one.
                filterSettings.SaveUnmanagedDevicesData = filterSettings.ViewUnmanagedDevices && properties.SaveUnmanagedDevicesData;
                FilterSettingsModel updatedFilterSettings = await _filterSettingsRepository.UpdateFilterSettings(filterSettings);

                // The IsDebugEnabled check avoids building the reflection-based string when debug
                // logging is off.
                if (Log.IsDebugEnabled)
                {
                    Log.DebugFormat("FilterSettings ({0}) is updated", FilterSettingsModelToString(filterSettings));
                }

                // The response carries the model returned by UpdateFilterSettings, not the locally
                // merged one.
                return Ok(updatedFilterSettings);
            }
            finally
            {
                Log.TraceEnd();
            }
        }

        /// <summary>
        /// To convert the FilterSettingsModel to string.
        /// </summary>
        /// <param name="filterSettingsModel">Filter Settings Model.</param>
        /// <returns>Returns FilterSettingsModel as string.</returns>
        private static string FilterSettingsModelToString(FilterSettingsModel filterSettingsModel)
        {
            // Builds "FilterSettingsModel { Name = value, ... }" from every public property found
            // by reflection, so properties added to the model appear without changes here.
            string filterSettingsModelString = nameof(FilterSettingsModel) + " { ";
            Type filterSettingsType = typeof(FilterSettingsModel);
            List<string> propertyStrings = new List<string>();

            foreach (var property in filterSettingsType.GetProperties())
            {
                string propertyString = property.Name + " = ";
                // A null property value leaves nothing after "= " instead of throwing, and a true
                // bool is written as "True".
                propertyString += property.GetValue(filterSettingsModel)?.ToString();
                propertyStrings.Add(propertyString);
            }

            filterSettingsModelString += string.Join(", ", propertyStrings) + " }";
            return filterSettingsModelString;
        }

        /// <summary>
        /// One logger shared by all instances, named after this controller type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(FilterSettingsController));
    }
}
