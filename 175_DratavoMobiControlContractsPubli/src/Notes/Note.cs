using System;

namespace Dratavo.MobiControl.Contracts.PublicApi.Notes
{
    /// <summary>
    /// Represents a single note
    /// </summary>
    public class Note
    {
        /// <summary>
        /// Type of the note
        /// </summary>
        public NoteType Type { get; set; }

        /// <summary>
        /// Represents the name and title of note
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Represents description of the body of note
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Represents the Icon of the note
        /// </summary>
        public NoteIcon Icon { get; set; }

        /// <summary>
        /// Represent the edit date of the note
        /// </summary>
        public DateTime? EditDate { get; set; }

        /// <summary>
        /// Represent the User name of the note
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Represent the referenceId of the note
        /// </summary>
        public string ReferenceId { get; set; }
    }
}
