/*
 * Describes a room as it passes between requests and the room service. It holds the room's id, an
 * optional owner, its participants, a P2P flag, an optional creation time, a room type, an
 * optional support channel and its configurations.
 */
using System;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.Room;
using Dratavo.DorriRo.LiveSupport.Share.Model.SupportRequest;
using System.Collections.Generic;
using Dratavo.DorriRo.LiveSupport.RoomService.Common.Configurations;

namespace Dratavo.DorriRo.LiveSupport.RoomService.Common.Contracts
{
    public class Room
    {
        public Guid Id { get; set; }

        public Guid? OwnerId { get; set; }

        public string Name { get; set; }

        public IList<RoomParticipant> Participants { get; set; }

        public bool IsP2P { get; set; }

        public DateTime? CreationTime { get; set; }

        public RoomType RoomType { get; set; }

        public SupportChannel? SupportChannel { get; set; }

        /// <summary>
        /// Set to an empty instance at construction, so a new Room has configurations to work with
        /// unless a caller replaces them.
        /// </summary>
        public RoomConfigurations Configurations { get; set; } = new RoomConfigurations();
    }
}
