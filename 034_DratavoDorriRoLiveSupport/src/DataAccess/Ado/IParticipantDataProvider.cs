/*
 * Declares the asynchronous data-access contract for participant records (ParticipantData), looked
 * up by Guid id, by one or many external ids, by display name, by type or by a search string, plus
 * writes for renaming, anonymizing and get-or-create. Every member except the two Extended reads
 * takes a CancellationToken. Participant type appears as a raw int in some signatures and as the
 * ParticipantType enum in the search ones.
 */
using System;
using ParticipantType = Dratavo.DorriRo.LiveSupport.Share.Model.Users.ParticipantType;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
public interface IParticipantDataProvider
{
    Task<IEnumerable<ParticipantData>> GetAllExtendedAsync();

    Task<IEnumerable<ParticipantData>> GetByIdsExtendedAsync(IEnumerable<Guid> ids);

    Task<IEnumerable<ParticipantData>> GetAllAsync(CancellationToken cancellationToken);

    Task<ParticipantData> GetAsync(Guid id, CancellationToken cancellationToken);

    Task<IEnumerable<ParticipantData>> GetByExternalIdAsync(string externalId, CancellationToken cancellationToken);

    Task<int> AnonymizeAsync(IEnumerable<Guid> entities, CancellationToken cancellationToken);

    /// <summary>
    /// participantType is the int form of ParticipantType, the same cast that
    /// ParticipantDataConverter.ToDataModel applies.
    /// </summary>
    Task<ParticipantData> GetOrCreateParticipantByExternalIdAsync(string externalId, string displayName, int participantType, CancellationToken cancellationToken);

    Task UpdateParticipantName(Guid id, string displayName, CancellationToken cancellationToken);

    Task<IEnumerable<ParticipantData>> GetByExternalIdAsync(IEnumerable<string> externalIds, CancellationToken cancellationToken);
    
    Task<IEnumerable<ParticipantData>> SearchParticipantByDisplayName(string displayName, CancellationToken cancellationToken);
    Task<IEnumerable<ParticipantData>> GetParticipantByType(int participantType, CancellationToken cancellationToken);

    Task<IEnumerable<ParticipantData>> SynchronizeDeviceNames(CancellationToken cancellationToken);


    /// <summary>
    /// take, skip and excludeUserId are nullable, and excludeUserId can be omitted.
    /// </summary>
    Task<(IEnumerable<ParticipantData> items, int totalCount)> SearchParticipants(string searchString, ParticipantType? participantType, int? take, int? skip, CancellationToken cancellationToken, System.Guid? excludeUserId = default);

    Task<int> SearchParticipantsCount(string searchString, ParticipantType? participantType, CancellationToken cancellationToken);

    Task<ParticipantData> GetOrCreateAnonymizedParticipant(CancellationToken cancellationToken);
}

/// <summary>
/// Values are distinct powers of two so columns combine, e.g. Id | DisplayName = 9.
/// </summary>
[Flags]
[global::System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
public enum ParticipantDataColumns : Int64
{
    /// <summary>
    /// -1 sets every bit of the Int64, so All contains any column flag, present or added later.
    /// </summary>
    All = -1,
    None = 0,
    Id = 1,
    Type = 2,
    ExternalId = 4,
    DisplayName = 8,
}
