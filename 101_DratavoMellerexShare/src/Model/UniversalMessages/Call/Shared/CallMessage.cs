/*
 * Base for call messages: each carries a CallId.
 */
using System;
using System.ComponentModel.DataAnnotations;

using Dratavo.Mellerex.Share.Model.UniversalMessages.Interfaces;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Call.Shared
{
    public class CallMessage : MellerexMessage
    {
        /// <summary>
        /// Required never rejects a Guid, which cannot be null, so an empty id passes this check.
        /// </summary>
        [Required]
        public virtual Guid CallId { get; set; }
    }
}
