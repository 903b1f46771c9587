using Dratavo.DorriRo.Service.Contracts.UserInfo;

namespace Dratavo.DorriRo.Service.Contracts.Ticket;

/// <summary>
/// A reporter entered by hand rather than taken from a directory.
/// </summary>
public class ReporterManualUserModel
{
    public string ReporterId { get; set; }

    public int GroupId { get; set; }

    public string FirstName { get; set; }

    public string LastName { get; set; }

    public string Email { get; set; }

    public string Phone { get; set; }

    public UserInfoModel ToUserInfoModel()
    {
        return new UserInfoModel
        {
            UserId = Guid.TryParse(ReporterId, out var id) ? id : Guid.Empty,
            FirstName = FirstName,
            LastName = LastName,
            Email = Email,
            Phone = Phone,
            UserType = UserInfoType.Manual
        };
    }
}
