/*
 * MediatR request asking for one profile of type T by its id.
 */
using System;

using MediatR;

namespace Dratavo.Mellerex.Share.Model.Profiles.Requests
{
    public class GetProfileRequest<T> : IRequest<T>
        where T : BaseProfile
    {
        public Guid ProfileId { get; set; }
    }
}
