/*
 * Serves battery pool data and settings: battery and device history, shifts, decommissioning, CSV
 * imports, chart thresholds for capacity, cycles, temperature and discharge rate, and rated and
 * battery capacity overrides. Nearly every action passes its input to BatteryPoolService and sends
 * the result back, either as a raw JSON string through Content or as a plain 200. Shift,
 * chart-config and capacity routes each add a specific general permission on top of the
 * class-level access. The pool CSV import also needs full access to the pool named in the route.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.SelfHost;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models;
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api.Controllers
{
    [Route("batterypool")]
    [Authorize]
    [LicenseAuthorize]
    [HasAnyGeneralAccess(DorriRoGlobalUserPermissions.AccessOI)]
    [ApiExplorerSettings(IgnoreApi = true)]
    public class BatteryPoolController : ApiControllerBase
    {
        private readonly BatteryPoolService _service;
        private readonly IXSightRoleService _roleService;
        private readonly IAccessControlService _accessControlService;
        private readonly string[] _poolEditActions;
        public BatteryPoolController(BatteryPoolService service,IXSightRoleService roleService, IAccessControlService accessControlService)
        {
            _service = service;
            _roleService = roleService;
            _accessControlService = accessControlService;
            _poolEditActions = ["CreateOIProfilePool"];
        }

        [HttpPost]
        [Route("order")]
        public async Task<IActionResult> SetOrder()
        {
            // Raw body text goes straight to the service, and the count it returns is sent as
            // text. For example, 4 rows becomes the body 4, which is still valid JSON.
            var json = await Request.Content.ReadAsStringAsync();

            var nEffected = _service.SetBatteryPoolOrder(json);

            return Content(nEffected.ToString());
        }

        [HttpGet]
        [Route("devices/{McDeviceId}/batteries")]
        public IActionResult GetLatestBatteriesForDevice(string McDeviceId)
        {
            // The device route always asks for the latest 5 batteries, while the battery route
            // below lets the caller choose topN.
            var result = _service.GetLatestBatteriesForDevice(McDeviceId, 5);

            return Content(result);
        }

        [HttpGet]
        [Route("batteries/{batteryId}/devices/{topN}")]
        public IActionResult GetLatestDevicesForBattery(int batteryId, int topN)
        {
            var result = _service.GetLatestDevicesForBattery(batteryId, topN);

            return Content(result);
        }

        [HttpGet]
        [Route("batteries/{batteryId}")]
        public IActionResult GetBatteryInfo(int batteryId)
        {
            var result = _service.GetBatteryInfo(batteryId);

            return Content(result);
        }

        [HttpGet]
        [Route("shifts")]
        public IActionResult GetShifts()
        {
            var result = _service.GetShifts();

            return Content(result);
        }

        [HttpPost]
        [HasAnyGeneralAccess(AppGlobalUserPermissions.ManageShifts)]
        [Route("shifts")]
        public async Task<IActionResult> ShiftsAdd()
        {
            var json = await Request.Content.ReadAsStringAsync();
            // Any exception while adding becomes a 400 with no detail. On success the new shift id
            // is returned as a bare JSON number.
            try
            {
                var id = _service.AddShift(json);

                return Content(id.ToString());
            }
            catch (Exception)
            {
                return BadRequest();
            }
        }

        [HttpDelete]
        [HasAnyGeneralAccess(AppGlobalUserPermissions.ManageShifts)]
        [Route("shifts/{id}")]
        public IActionResult DeleteShift(int id)
        {
            // Returns 200 once the call returns; no result is checked.
            _service.DeleteShiftById(id);

            return Ok();
        }

        [HttpPost]
        [Route("decommission")]
        public async Task<IActionResult> Decommission([FromBody] SbDecomission body)
        {
            // The body is bound from JSON. The action awaits nothing and answers 200 once the
            // service call returns.
            _service.SetDecommisionStatus(body);

            return Ok();
        }

        /// <summary>
        /// The access check is given the route parameter name poolId, so the caller needs pool full
        /// access on that pool specifically.
        /// </summary>
        [HasAccessToFeature("poolId", ResourceType.Pool, PoolUserPermissions.PoolFullAccess)]
        [HttpPost]
        [Route("{poolId}/batteries/csvUpload")]
        public async Task<IActionResult> CsvUpload(int poolId, IFormFile uploadedFile)
        {
            // A missing form file and a zero-byte file are both rejected before any type check.
            if (uploadedFile == null || uploadedFile.Length == 0)
                return BadRequest("No file uploaded.");

            var fileExtension = Path.GetExtension(uploadedFile.FileName);
            var isValidContentType = uploadedFile.ContentType.Equals("text/csv", StringComparison.OrdinalIgnoreCase) ||
                                     uploadedFile.ContentType.Equals("application/csv", StringComparison.OrdinalIgnoreCase);
            var isValidExtension = string.Equals(fileExtension, ".csv", StringComparison.OrdinalIgnoreCase);

            // Either check is enough: a file named data.txt sent as text/csv passes, as does
            // data.csv sent as application/octet-stream. A file is rejected only when both checks
            // fail.
            if (!isValidContentType && !isValidExtension)
            {
                return BadRequest("Invalid file type. Only CSV files are allowed.");
            }

            try
            {
                // The stream is disposed when the using block ends, which happens after the
                // awaited insert completes, so the service reads it while it is still open.
                using (var stream = uploadedFile.OpenReadStream())
                {
                    var result = await _service.BulkInsertCsvAsync(stream, poolId, User.GetUserName());

                    return Content(result);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are passed through ErrorSanitizer before their text goes into the 400
                // body.
                return BadRequest(ErrorSanitizer.Sanitize(ex));
            }
        }

        [HttpPost]
        [Route("csvUploadDecom")]
        public IActionResult CsvUploadDecom(IFormFile uploadedFile)
        {
            // Applies the same empty-file and either-or type checks as the pool upload, but no
            // pool id or pool permission applies here.
            if (uploadedFile == null || uploadedFile.Length == 0)
                return BadRequest("No file uploaded.");

            var fileExtension = Path.GetExtension(uploadedFile.FileName);
            var isValidContentType = uploadedFile.ContentType.Equals("text/csv", StringComparison.OrdinalIgnoreCase) ||
                                     uploadedFile.ContentType.Equals("application/csv", StringComparison.OrdinalIgnoreCase);
            var isValidExtension = string.Equals(fileExtension, ".csv", StringComparison.OrdinalIgnoreCase);
            if (!isValidContentType && !isValidExtension)
            {
                return BadRequest("Invalid file type. Only CSV files are allowed.");
            }
            try
            {                
                // The service reads the form file itself, and the pair it returns is sent as a
                // two-number array. For example, 7 updated and 2 failed gives [7,2].
                var (nIsUpdated, nBatteryFailedToUpdate) = _service.DecommissionCsv(uploadedFile);
               
                return Ok(new[] { nIsUpdated, nBatteryFailedToUpdate });
            }
            catch (Exception ex)
            {
                return BadRequest(ErrorSanitizer.Sanitize(ex));
            }
        }

        [HttpGet]
        [Route("config/capacity")]
        public IActionResult GetCapacityConfig()
        {
            var json = _service.GetSbCapacityConfig();

            return Content(json);
        }

        [HttpPost]
        [Route("config/capacity")]
        [HasAnyGeneralAccess(AppGlobalUserPermissions.ManageChartConfigurations)]
        public async Task<IActionResult> UpdateCapacityConfig()
        {
            var json = await Request.Content.ReadAsStringAsync();
            // The update actions for capacity, cycles and discharge rate forward the body text
            // unchanged and reply 200 with no content. A throw from the service is not caught
            // here.
            _service.UpdateSbCapacityConfig(json);

            return Ok();
        }

        [HttpGet]
        [Route("config/cycles")]
        public IActionResult GetCyclesConfig()
        {
            var json = _service.GetSbCyclesConfig();

            return Content(json);
        }

        [HttpPost]
        [Route("config/cycles")]
        [HasAnyGeneralAccess(AppGlobalUserPermissions.ManageChartConfigurations)]
        public async Task<IActionResult> UpdateCyclesConfig()
        {
            var json = await Request.Content.ReadAsStringAsync();
            _service.UpdateSbCyclesConfig(json);

            return Ok();
        }

        [HttpGet]
        [Route("config/temperature")]
        public TemperatureConfig GetTemperatureConfig()
        {
            // Unlike the other config reads, this returns a typed object that MVC serializes, not
            // a prebuilt JSON string.
            return _service.GetSbTemperatureConfig();
        }

        [HttpPost]
        [Route("config/temperature")]
        [HasAnyGeneralAccess(AppGlobalUserPermissions.ManageChartConfigurations)]
        public async Task<IActionResult> UpdateTemperatureConfig([FromBody]TemperatureConfig tempConfig)
        {
            // Only TempCold and TempHot are taken from the bound object.
            _service.UpdateSbTemperatureConfig(tempConfig.TempCold, tempConfig.TempHot);

            return Ok();
        }

        [HttpGet]
        [Route("config/disrate")]
        public IActionResult GetDisRateConfig()
        {
            var json = _service.GetSbDisRateConfig();

            return Content(json);
        }

        [HttpPost]
        [Route("config/disrate")]
        [HasAnyGeneralAccess(AppGlobalUserPermissions.ManageChartConfigurations)]
        public async Task<IActionResult> UpdateSbDisRateConfig()
        {
            var json = await Request.Content.ReadAsStringAsync();
            _service.UpdateSbDisRateConfig(json);

            return Ok();
        }

        [HttpGet]
        [Route("ratedcapacity")]
        [HasAnyGeneralAccess(AppGlobalUserPermissions.ManageRatedCapacities)]
        public IActionResult GetModelOverrideRatedCapacity()
        {
            // Reading overrides also requires the rated-capacity permission, unlike the chart
            // config reads above.
            var json = _service.GetOverriddenRatedCapacity();

            return Content(json);
        }

        [HttpPost]
        [Route("ratedcapacity")]
        [HasAnyGeneralAccess(AppGlobalUserPermissions.ManageRatedCapacities)]
        public IActionResult UpdateRatedCapacity([FromBody] RatedCapacity[] capacities)
        {
            // Each model is updated by its own call, in array order. An empty array does nothing
            // and still returns 200. A throw stops the loop after the earlier models were already
            // sent.
            foreach (var capacity in capacities)
            {
                _service.UpdateRatedCapacity(capacity.ModelId, capacity.Config);
            }

            return Ok();
        }

        [HttpGet]
        [Route("batteryCapacity")]
        [HasAnyGeneralAccess(AppGlobalUserPermissions.ManageRatedCapacities)]
        public IActionResult GetBatteryCapacities()
        {
            var json = _service.GetBatteryCapacities();

            return Content(json);
        }
        [HttpPost]
        [Route("batteryCapacity")]
        [HasAnyGeneralAccess(AppGlobalUserPermissions.ManageRatedCapacities)]
        public IActionResult UpdateBatteryCapacity([FromBody] RatedCapacity[] capacities)
        {
            foreach (var capacity in capacities)
            {                
                // Same loop as the rated capacity update, except each call also carries the
                // caller's public user id.
                _service.UpdateBatteryCapacities(capacity.ModelId, capacity.Config,User.Identity.GetUserInfoPublicId());
            }

            return Ok();
        }
    }
}
