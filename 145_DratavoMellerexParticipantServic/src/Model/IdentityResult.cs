/*
 * Carries a success flag and error descriptions; Errors starts as an empty list, so callers can
 * iterate it without a null check.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model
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
