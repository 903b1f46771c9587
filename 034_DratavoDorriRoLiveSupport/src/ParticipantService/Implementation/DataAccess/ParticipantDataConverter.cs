/*
 * Maps participant records to service models and back. ToModel copies only the shared fields.
 * ToModelExtended picks the technician or device mapping from the record's runtime subclass.
 * ToDataModel reverses the base mapping. Every method returns null for a null input.
 */
using Dratavo.DorriRo.LiveSupport.ParticipantService.Abstractions.Model;
using Dratavo.DorriRo.LiveSupport.ParticipantService.Implementation.DataAccess.Extensions;
using Data = Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

namespace Dratavo.DorriRo.LiveSupport.ParticipantService.Implementation.DataAccess;

using System;

public static class ParticipantDataConverter
{
    /// <summary>
    /// Type!.Value throws InvalidOperationException when the stored Type is null, so records must
    /// carry a type.
    /// </summary>
    public static MellerexParticipant? ToModel(this Data.ParticipantData? participantData)
    {
        if (participantData == null)
            return null;

        return new MellerexParticipant
        {
            Id = participantData.Id,
            DisplayName = participantData.DisplayName,
            ExternalId = participantData.ExternalId,
            Type = (Share.Model.Users.ParticipantType)participantData.Type!.Value,
        };
    }
    /// <summary>
    /// The pattern variables have the subclass types, so the more specific ToModel overloads are
    /// called rather than the base one. A plain ParticipantData throws, with the stored Type in the
    /// message.
    /// </summary>
    public static MellerexParticipant? ToModelExtended(this Data.ParticipantData? participantData)
    {
        if (participantData == null)
            return null;

        return participantData switch
        {
            TechnicianParticipantData technicianData => technicianData.ToModel(),
            DeviceParticipantData deviceData => deviceData.ToModel(),
            _ => throw new InvalidOperationException($"Invalid type: {participantData.Type}")
        };
    }

    /// <summary>
    /// Type is always Technician here, whatever value the record holds.
    /// </summary>
    public static TechnicianParticipant? ToModel(this TechnicianParticipantData? participantData)
    {
        if (participantData == null)
            return null;

        return new TechnicianParticipant
        {
            Id = participantData.Id,
            DisplayName = participantData.DisplayName,
            ExternalId = participantData.ExternalId,
            Type = Share.Model.Users.ParticipantType.Technician,
            FirstName = participantData.FirstName,
            LastName = participantData.LastName,
            Email = participantData.Email
        };
    }

    public static DeviceParticipant? ToModel(this DeviceParticipantData? participantData)
    {
        if (participantData == null)
            return null;

        // Type is taken from the record, so device models carry the stored device type.
        return new DeviceParticipant
        {
            Id = participantData.Id,
            DisplayName = participantData.DisplayName,
            ExternalId = participantData.ExternalId,
            Type = (Share.Model.Users.ParticipantType)participantData.Type!.Value,
            OsVersion = participantData.OsVersion,
            McConnectionId = participantData.McConnectionId,
            FamilyId = participantData.FamilyId,
            IsAgentOnline= participantData.IsAgentOnline,
            GroupPath = participantData.GroupPath
        };
    }

    /// <summary>
    /// Only the four shared fields are written, so subclass model fields are not carried into the
    /// record.
    /// </summary>
    public static Data.ParticipantData? ToDataModel(this MellerexParticipant? participant)
    {
        if (participant is null)
            return null;

        return new Data.ParticipantData
        {
            Id = participant.Id,
            DisplayName = participant.DisplayName,
            ExternalId = participant.ExternalId,
            Type = (int)participant.Type
        };
    }
}
