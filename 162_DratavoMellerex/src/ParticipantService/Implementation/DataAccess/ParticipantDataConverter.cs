/*
 * Maps participant rows from the ADO data layer to model participants and back, with null input
 * always giving null. Where Type is read, the nullable int is cast through Type.Value, so a row
 * with no Type throws InvalidOperationException. ToModelExtended picks the subtype mapping from
 * the row's runtime class.
 */
using Dratavo.Mellerex.DataAccess.Ado;
using Dratavo.Mellerex.ParticipantService.Implementation.DataAccess.Extensions;
using Dratavo.Mellerex.ParticipantService.Model;
using Dratavo.Mellerex.Share.Model.Users;
using System;

namespace Dratavo.Mellerex.ParticipantService.Implementation.DataAccess;

public static class ParticipantDataConverter
{
    /// <summary>
    /// Copies only the four shared fields, so a derived row loses its subtype fields here.
    /// </summary>
    public static MellerexParticipant ToModel(this ParticipantData participantData)
    {
        return participantData == null
            ? null
            : new MellerexParticipant
            {
                Id = participantData.Id,
                DisplayName = participantData.DisplayName,
                ExternalId = participantData.ExternalId,
                Type = (ParticipantType)participantData.Type.Value
            };
    }

    /// <summary>
    /// Returns a TechnicianParticipant or DeviceParticipant typed as MellerexParticipant, chosen by
    /// the row's runtime class rather than its Type value.
    /// </summary>
    public static MellerexParticipant ToModelExtended(this ParticipantData participantData)
    {
        if (participantData == null)
            return null;

        // The pattern variable's static type binds the call to the technician overload; calling
        // ToModel on participantData would bind to the base overload instead.
        if (participantData is TechnicianParticipantData technicianParticipantData)
            return technicianParticipantData.ToModel();

        if (participantData is DeviceParticipantData deviceParticipantData)
            return deviceParticipantData.ToModel();

        // A plain ParticipantData or any other subclass ends here, and the message shows its
        // stored Type.
        throw new InvalidOperationException($"Invalid type: {participantData.Type}");
    }

    /// <summary>
    /// Type is fixed to Technician, so the stored Type is never read and may be null.
    /// </summary>
    public static TechnicianParticipant ToModel(this TechnicianParticipantData participantData)
    {
        return participantData == null
            ? null
            : new TechnicianParticipant
            {
                Id = participantData.Id,
                DisplayName = participantData.DisplayName,
                ExternalId = participantData.ExternalId,
                Type = ParticipantType.Technician,
                FirstName = participantData.FirstName,
                LastName = participantData.LastName,
                Email = participantData.Email
            };
    }

    public static DeviceParticipant ToModel(this DeviceParticipantData participantData)
    {
        return participantData == null
            ? null
            : new DeviceParticipant
            {
                Id = participantData.Id,
                DisplayName = participantData.DisplayName,
                ExternalId = participantData.ExternalId,
                Type = (ParticipantType)participantData.Type.Value,
                OsVersion = participantData.OsVersion,
                McConnectionId = participantData.McConnectionId,
                FamilyId = participantData.FamilyId,
                IsAgentOnline = participantData.IsAgentOnline,
                GroupPath = participantData.GroupPath
            };
    }

    /// <summary>
    /// Writes back only the base fields, storing the enum as its int value, the reverse of the cast
    /// in ToModel.
    /// </summary>
    public static ParticipantData ToDataModel(this MellerexParticipant participant)
    {
        return participant == null
            ? null
            : new ParticipantData
            {
                Id = participant.Id,
                DisplayName = participant.DisplayName,
                ExternalId = participant.ExternalId,
                Type = (int)participant.Type

            };
    }
}
