using System;
using MediatR;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.Profiles.Requests
{
    /// <typeparam name="T">Any one of the profile types <see cref="BaseProfile"/></typeparam>
    public class GetProfileRequest<T> : IRequest<T> where T : BaseProfile
    {
        /// <summary>
        /// Id of the profile of type T to fetch.
        /// </summary>
        public Guid ProfileId { get; set; }
    }
}
