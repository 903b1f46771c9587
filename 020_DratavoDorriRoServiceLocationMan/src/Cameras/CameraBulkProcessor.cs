using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.LocationService.Database.Access.Cameras;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;
using Dratavo.DorriRo.Service.LocationManager.Api.Models;

namespace Dratavo.DorriRo.Service.LocationManager.Api.Cameras
{
    /// <inheritdoc />
    public sealed class CameraBulkProcessor : ICameraBulkProcessor
    {
        public const string XvaNotFound = "XvaNotFound";
        public const string CameraNameEmpty = "CameraNameEmpty";

        private readonly ICameraRepository cameraRepository;

        public CameraBulkProcessor(ICameraRepository cameraRepository)
        {
            this.cameraRepository = cameraRepository ?? throw new ArgumentNullException(nameof(cameraRepository));
        }

        /// <summary>
        /// The FQDN is matched without regard to case against the video agents of the Cook database. A name is unique
        /// when no camera of that agent has it already and no earlier row of the request names it for the same agent
        /// (names compared trimmed and without regard to case).
        /// </summary>
        public async Task<List<CameraBulkLookUpResponseModel>> LookUpXvaAndValidateCameraName(List<CameraBulkLookUpModel> request, CancellationToken cancellationToken)
        {
            var xvas = await cameraRepository.GetAllXvaFromCookDatabase(cancellationToken);
            var rows = request.Select(row =>
            {
                var xva = xvas.FirstOrDefault(x => string.Equals(x.Fqdn, row.Fqdn?.Trim(), StringComparison.OrdinalIgnoreCase));
                return new CameraBulkLookUpResponseModel
                {
                    RowNumber = row.RowNumber,
                    Fqdn = row.Fqdn,
                    Name = row.Name,
                    XvaId = xva?.Id,
                    ErrorCode = xva == null ? XvaNotFound : string.IsNullOrWhiteSpace(row.Name) ? CameraNameEmpty : null,
                };
            }).ToList();

            var named = rows.Where(r => r.ErrorCode == null).ToList();
            var existing = named.Count == 0
                ? new HashSet<(int, string)>()
                : (await cameraRepository.GetExistingCameraNames(
                        named.Select(r => new CameraNameUniqueModel { XcsId = r.XvaId!.Value, Name = r.Name }).ToList(), cancellationToken))
                    .Select(c => (c.XcsId, Normalize(c.Name))).ToHashSet();

            var seen = new HashSet<(int, string)>();
            return rows.Select(r => r.ErrorCode != null
                    ? r
                    : r with { IsCameraNameUnique = !existing.Contains((r.XvaId!.Value, Normalize(r.Name))) && seen.Add((r.XvaId.Value, Normalize(r.Name))) })
                .ToList();
        }

        private static string Normalize(string name) => name.Trim().ToLowerInvariant();
    }
}
