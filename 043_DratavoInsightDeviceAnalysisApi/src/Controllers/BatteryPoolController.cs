/*
 * Routes battery-pool requests to BatteryPoolService: pool ordering, per-device and per-battery
 * histories, shift management, decommissioning, CSV import of batteries into a pool, and the
 * capacity, cycles, temperature, disrate and rated-capacity settings. Most actions hand the raw
 * request body or route values straight to the service and return its string result through
 * Content, which ASP.NET Core sends as text/plain. Every action sits behind the class-level
 * Authorize, LicenseAuthorize and AccessOI attributes, and the shift changes and CSV upload carry
 * extra checks of their own. The CSV upload is the one action that reshapes input itself,
 * stripping a multipart wrapper from the file bytes before import.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dratavo.HelpDesk.Framework.RestApi.Security;
using Dratavo.HelpDesk.Framework.Security.UserAccessControl;
using Dratavo.HelpDesk.Framework.SelfHost;
using Dratavo.Insight.DeviceAnalysis.Lib.Services;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;


namespace Dratavo.Insight.DeviceAnalysis.Api.Controllers
{
    [ApiExplorerSettings(IgnoreApi = true)]
    [Authorize]
    [LicenseAuthorize]
    [HasAnyGeneralAccess("AccessOI")]
    [Route("batterypool")]
    public class BatteryPoolController : ApiControllerBase
    {
        private readonly BatteryPoolService _service;
        private readonly IXSightRoleService _roleService;
        private readonly IAccessControlService _accessControlService;
        private readonly string[] _permissionsForUploadResource;
        public BatteryPoolController(BatteryPoolService service, IXSightRoleService roleService, IAccessControlService accessControlService)
        {
            _service = service;
            _roleService = roleService;
            _accessControlService = accessControlService;
            _permissionsForUploadResource = new[] { "CreateOIProfilePool" };
        }

        [HttpPost]
        [Route("order")]
        public async Task<IActionResult> SetOrder()
        {
            // The body is read as a raw string and parsed by the service, so the action has no
            // model binding or validation of its own.
            var postJson = await Request.Content.ReadAsStringAsync();
            var orders = _service.SetBatteryPoolOrder(postJson);
            return Content(orders.ToString());
        }

        [HttpGet]
        [Route("devices/{McDeviceId}/batteries")]
        public IActionResult GetLatestBatteriesForDevice(string McDeviceId)
        {
            // The count argument is fixed at 5 for both history lookups, and callers cannot change
            // it through the route.
            var content = _service.GetLatestBatteriesForDevice(McDeviceId, 5);
            return Content(content);
        }

        [HttpGet]
        [Route("batteries/{batteryId}/devices")]
        public IActionResult GetLatestDevicesForBattery(int batteryId)
        {
            var content = _service.GetLatestDevicesForBattery(batteryId, 5);
            return Content(content);
        }

        [HttpGet]
        [Route("batteries/{batteryId}")]
        public IActionResult GetBatteryInfo(int batteryId)
        {
            var content = _service.GetBatteryInfo(batteryId);
            return Content(content);
        }

        [HttpGet]
        [Route("shifts")]
        public IActionResult GetShifts()
        {
            var shifts = _service.GetShifts();
            return Content(shifts);
        }

        [HttpPost]
        [HasAnyGeneralAccess("ManageShifts")]
        [Route("shifts")]
        public async Task<IActionResult> ShiftsAdd()
        {
            var postJson = await Request.Content.ReadAsStringAsync();
            // Any failure in parsing or storing the shift becomes a bare 400 with no body, so the
            // cause is not sent to the caller. On success the new id is returned as text.
            try
            {
                var id = _service.AddShift(postJson);
                return Content(id.ToString());
            }
            catch (Exception)
            {
                return BadRequest();
            }
        }

        [HttpDelete]
        [HasAnyGeneralAccess("ManageShifts")]
        [Route("shifts/{id}")]
        public IActionResult DeleteShift(int id)
        {
            // Returns 200 whenever the service call returns without throwing. The controller
            // itself does not check whether the id existed.
            _service.DeleteShiftById(id);
            return Ok();
        }

        [HttpPost]
        [Route("decommission")]
        public async Task<IActionResult> Decommission([FromBody] Lib.Models.SbDecomission body)
        {
            _service.SetDecommisionStatus(body);
            return Ok();
        }

        [HttpPost]
        [Route("{poolId}/batteries/csvUpload")]
        [HasAccessToFeature("poolId", HelpDesk.Framework.Security.Models.AccessControl.ResourceType.Pool, "PoolFullAccess")]
        public async Task<IActionResult> csvUpload(int poolId, IFormFile uploadedFile)
        {
            // A missing form field and a zero-length file are both rejected before anything is
            // read.
            if (uploadedFile == null || uploadedFile.Length == 0)
            {
                return BadRequest("No file uploaded.");
            }

            var fileExtension = Path.GetExtension(uploadedFile.FileName);
            // A file passes if any one of three conditions holds: content type text/csv, content
            // type application/csv, or a .csv extension compared case-insensitively. For example,
            // data.CSV sent as application/octet-stream is accepted.
            if (!uploadedFile.ContentType.Equals("text/csv", StringComparison.OrdinalIgnoreCase) &&
                !uploadedFile.ContentType.Equals("application/csv", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(fileExtension, ".csv", StringComparison.OrdinalIgnoreCase))
            {
                return BadRequest("Invalid file type. Only CSV files are allowed.");
            }

            try
            {
                using (var memoryStream = new MemoryStream())
                {
                    await uploadedFile.CopyToAsync(memoryStream);
                    var byreplace = memoryStream.ToArray();
                    // The whole file is decoded with Encoding.Default only so that text can be
                    // found and cut. The cut result is encoded back with the same encoding before
                    // import.
                    var sbyteToReplace = Encoding.Default.GetString(byreplace);
                    // A blank line marks the end of a multipart part header. If none is found, the
                    // original bytes are imported unchanged.
                    var headerEnd = sbyteToReplace.IndexOf("\r\n\r\n");
                    if (headerEnd < 0)
                    {
                        return Content(_service.InsertCsvDataIntoTable(byreplace, poolId, this.User.GetUserName()));
                    }
                    // Example: for "--abc\r\nContent-Disposition:
                    // form-data\r\n\r\nid,name\r\n1,x\r\n\r\n--abc--", the prefix is everything
                    // through the first blank line and the first split line is "--abc". The two
                    // replacements then leave "id,name\r\n1,x".
                    var startOfCSVFile = sbyteToReplace.Substring(0, headerEnd + 4);
                    var rerultParts = Regex.Split(startOfCSVFile, @"\r\n|\r|\n", RegexOptions.None, TimeSpan.FromSeconds(2)).ToList();
                    // Regex.Replace removes every occurrence of the escaped prefix, not only the
                    // first. The two-second timeout bounds each match, and a timeout surfaces as
                    // an exception caught below.
                    var string2 = Regex.Replace(sbyteToReplace, Regex.Escape(startOfCSVFile), "", RegexOptions.None, TimeSpan.FromSeconds(2));
                    var string3 = Regex.Replace(string2, Regex.Escape("\r\n\r\n" + rerultParts[0] + "--"), "", RegexOptions.None, TimeSpan.FromSeconds(2));
                    var bytearrya = Encoding.Default.GetBytes(string3);
                    return Content(_service.InsertCsvDataIntoTable(bytearrya, poolId, this.User.GetUserName()));
                }
            }
            catch (Exception e)
            {
                // Failures, including regex timeouts and import errors, return 400 with the text
                // produced by ErrorSanitizer.Sanitize.
                return BadRequest(ErrorSanitizer.Sanitize(e));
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
        public async Task<IActionResult> UpdateCapacityConfig()
        {
            var json = await Request.Content.ReadAsStringAsync();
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
        public async Task<IActionResult> UpdateCyclesConfig()
        {
            var json = await Request.Content.ReadAsStringAsync();
            _service.UpdateSbCyclesConfig(json);
            return Ok();
        }

        [HttpGet]
        [Route("config/temperature")]
        public Lib.Models.TemperatureConfig GetTemperatureConfig()
        {
            // Unlike the other getters, this returns the model itself, so the response goes
            // through the configured output formatter instead of Content.
            return _service.GetSbTemperatureConfig();
        }

        [HttpPost]
        [Route("config/temperature")]
        public async Task<IActionResult> UpdateTemperatureConfig([FromBody] Lib.Models.TemperatureConfig tempConfig)
        {
            // Only TempCold and TempHot are passed on; any other members of the posted model are
            // not used here.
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
        public async Task<IActionResult> UpdateSbDisRateConfig()
        {
            var json = await Request.Content.ReadAsStringAsync();
            _service.UpdateSbDisRateConfig(json);
            return Ok();
        }
        [HttpGet]
        [Route("ratedcapacity")]
        public IActionResult GetModelOverrideRatedCapacity()
        {
            var modelRatedCapacity = _service.GetOverriddenRatedCapacity();
            return Content(modelRatedCapacity);
        }

        [HttpPost]
        [Route("ratedcapacity")]
        public IActionResult UpdateRatedCapacity([FromBody] Lib.Models.RatedCapacity[] capacities)
        {
            // Each entry is saved with its own service call, in array order. If one call throws,
            // entries before it stay saved and later ones are skipped. An empty array returns 200
            // with nothing changed.
            foreach (var capacity in capacities)
            {
                _service.UpdateRatedCapacity(capacity.modelId, capacity.config);
            }
            return Ok();
        }
    }
}
