using System;
using System.Collections.Generic;
using Dratavo.DorriRo.Service.Contracts.Location;

namespace Dratavo.DorriRo.Service.Contracts.Building
{
    ///<summary>
    /// Represents summary of a building and its floors
    ///</summary>
    public class BuildingSummary
    {
        /// <summary>
        /// Gets or sets the building Id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets the building name.
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// Gets or sets the icon of the building type.
        /// </summary>
        public int IconId { get; set; }

        /// <summary>
        /// Gets or sets the floors of the building.
        /// </summary>
        public List<LocationSummary> Floors { get; set; }
    }
}
