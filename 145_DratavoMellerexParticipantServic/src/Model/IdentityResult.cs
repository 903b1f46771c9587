using System.Collections.Generic;

namespace Dratavo.Mellerex.ParticipantService.Model
{
    public class IdentityResult
    {
        public bool Succeeded { get; set; }        
        public List<IdentityError> Errors { get; set; } = new List<IdentityError>();
    }

    public class IdentityError
    {
        public string Description { get; set; }        
    }
}
