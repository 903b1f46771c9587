using System;

namespace Dratavo.DorriRo.Service.Contracts.Reports
{
    /// <summary>
    /// The user who created or last updated a report.
    /// </summary>
    public record ReportUser(Guid UserId, string Name);
}
