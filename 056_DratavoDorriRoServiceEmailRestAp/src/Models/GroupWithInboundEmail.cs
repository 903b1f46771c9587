namespace Dratavo.DorriRo.Service.Email.RestApi.Models
{
    /// <summary>
    /// This class is a model which combines a group's id with it's email config id 
    /// </summary>
    public class GroupWithInboundEmail
    {
        /// <summary>
        /// The id of the group
        /// </summary>
        public int GroupId { get; set; }

        /// <summary>
        /// The id of the inbound config of the group.
        /// </summary>
        public int EmailConfigId { get; set; }
    }
}
