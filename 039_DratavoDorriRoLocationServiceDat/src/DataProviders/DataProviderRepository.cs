/*
 * Stores and reads data providers, with each public method opening its own context from the
 * factory and disposing it when the method ends. Writes first normalise and validate the provider.
 * They then use the credential generator chosen by provider type from a dictionary built at
 * construction. Create has it fill in new ingress credentials, Update removes generated credential
 * types and keeps only credentials already stored, and RegenerateCredentials writes fresh
 * generated credentials and returns them. Deletes mark the affected locations, remove the
 * providers, save, then clean up buildings and images and report the location ids.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.EntityFrameworkCore;

using FluentValidation;
using Dratavo.DorriRo.LocationService.Database.Access.Framework;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Database.Access.LocationImages;
using Dratavo.DorriRo.LocationService.Framework.Contracts;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Data;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.Database.Access.DataProviders;

/// <summary>
/// Database implementation of the data provider repository
/// </summary>
/// <param name="dbContextFactory"></param>
/// <param name="validator"></param>
/// <param name="credentialGenerators"></param>
internal class DataProviderRepository(IDbContextFactory dbContextFactory
                                      , IValidator<DataProvider> validator
                                      , IEnumerable<IDataProviderCredentialGenerator> credentialGenerators) : IDataProviderRepository
{
    private readonly IDbContextFactory _dbContextFactory = dbContextFactory;
    private readonly IValidator<DataProvider> _validator = validator;
    /// <summary>
    /// ToDictionary throws at construction if two generators report the same Type; a provider type
    /// with no generator is only detected later, when GetCredentialGenerator is called.
    /// </summary>
    private readonly Dictionary<DataProviderType, IDataProviderCredentialGenerator> _credentialGenerators = credentialGenerators.ToDictionary(generator => generator.Type);

    /// <inheritdoc/>
    public async Task<DataProvider> GetById(Guid dataProviderId, CancellationToken token = default)
    {
        using var context = _dbContextFactory.CreateContext();
        var data = await context.Get<DataProviderDataModel>(dataProviderId);
        return data.ToDataProvider();
    }

    /// <inheritdoc/>
    public Task<DataProvider> GetByIngressUserName(string userName, DataProviderType providerType, CancellationToken token = default)
    {
        // This method is not async, so a null or whitespace-only user name throws at the call
        // itself rather than when the returned task is awaited.
        ArgumentNullException.ThrowIfNull(userName);
        if (string.IsNullOrWhiteSpace(userName))
        {
            throw new ArgumentException("Please specify a UserName to search for.", nameof(userName));
        }
        return GetByIngressUserNameInternal(userName, providerType);
    }

    /// <inheritdoc/>
    public async Task<IList<DataProvider>> GetAll(bool includeSystemProviders = false, CancellationToken token = default)
    {
        using var context = _dbContextFactory.CreateContext();
        // Rows with DataProviderTypeId 0 are left out unless includeSystemProviders is true, in
        // which case every row is returned.
        return await context.ExecuteQueryAsync<DataProviderDataModel, List<DataProvider>>(
                        async q => await q
                                         // Filter by includeSystemProviders
                                         .Where(d => includeSystemProviders || d.DataProviderTypeId != 0)
                                         .Select(d => d.ToDataProvider())
                                         .ToListAsync(token));
    }

    /// <inheritdoc/>
    public async Task<IList<DataProvider>> GetByProviderType(DataProviderType dataProviderType, CancellationToken token = default)
    {
        using var context = _dbContextFactory.CreateContext();
        // Matches on the enum's numeric value stored in DataProviderTypeId.
        return await context.ExecuteQueryAsync<DataProviderDataModel, List<DataProvider>>(
                        async x => await x.Where(dataModel => dataModel.DataProviderTypeId == (int)dataProviderType)
                                           .Select(d => d.ToDataProvider())
                                           .ToListAsync(cancellationToken: token));
    }

    /// <inheritdoc/>
    public async Task<IList<DataProvider>> GetByIds(IList<Guid> dataProviderIds, CancellationToken token = default)
    {
        using var context = _dbContextFactory.CreateContext();
        // An empty id list matches no rows and yields an empty list; ids with no row are simply
        // absent from the result.
        return await context.ExecuteQueryAsync<DataProviderDataModel, List<DataProvider>>(
                        async x => await x.Where(y => dataProviderIds.Contains(y.Id))
                                          .Select(d => d.ToDataProvider())
                                          .ToListAsync(cancellationToken: token));
    }

    /// <inheritdoc/>
    public async Task<Guid> Create(DataProvider dataProvider, CancellationToken token = default)
    {
        // Runs before validation, so the validator sees CreatedBy, ModifiedBy and CreatedDate
        // already filled in.
        SetCreationDetails(dataProvider);

        // A null name becomes an empty string and surrounding whitespace is trimmed, so validation
        // checks the value that will be stored.
        dataProvider.Name = dataProvider.Name?.Trim() ?? "";
        // A failed validation throws here, before any credentials are generated or anything is
        // written.
        await _validator.ValidateAndThrowAsync(dataProvider, token);

        var credentialGenerator = GetCredentialGenerator(dataProvider.DataProviderType);
        // The generator sets credentials on the provider object itself, so they are included when
        // it is mapped to the data model below.
        await credentialGenerator.SetNewIngressCredentials(dataProvider);

        using var context = _dbContextFactory.CreateContext();
        var model = dataProvider.ToDataModel();
        context.AddOrUpdate(model);
        await context.SaveChangesAsync(token);
        // The id is read from the model after the save, so it reflects the key as persisted.
        return model.Id;
    }

    /// <inheritdoc/>
    public async Task<bool> Update(DataProvider dataProvider, CancellationToken token = default)
    {
        // Trim name
        dataProvider.Name = dataProvider.Name?.Trim() ?? "";
        // The name is trimmed before this check, matching what Create does.
        await _validator.ValidateForUpdateAsync(dataProvider, token);

        var credentialGenerator = GetCredentialGenerator(dataProvider.DataProviderType);
        // Drop any generated credentials.
        // Credentials for data providers are generated in Create and RegenerateCredentials
        foreach (var generatedType in credentialGenerator.GeneratedTypes)
        {
            // Removing a type that is not present does nothing, so providers without generated
            // credentials pass through unchanged.
            dataProvider.Credentials.Remove(generatedType);
        }

        // A provider missing from the database makes Update throw DbUpdateConcurrencyException
        // instead of inserting a new row.
        using var context = _dbContextFactory.CreateContext();
        // Get the latest value of the IngressSecret
        var dataProviderFromDb = await context.Get<DataProviderDataModel>(dataProvider.Id)
                                     ?? throw new DbUpdateConcurrencyException($"Data provider with Id = {dataProvider.Id} is not found");
        // If this is null, the lookup below finds nothing, so every incoming credential is
        // dropped.
        var credentialDataModelList = dataProviderFromDb.Credentials;
        // Keep only credentials that exist in the database, with their stored Id
        foreach (var credential in dataProvider.Credentials.Values.ToList())
        {
            // Incoming credentials are matched to stored ones by credential type; the loop walks a
            // ToList snapshot, so entries can be removed and re-added without invalidating the
            // enumeration.
            var existing = credentialDataModelList?.FirstOrDefault(c => c.CredentialTypeId == (int)credential.CredentialType);
            if (existing != null)
            {
                // Update the Id (could rely on stale or updated if we only look up on CredentialType below)
                var updatedCredential = credential;
                updatedCredential.ModifiedBy = dataProvider.ModifiedBy;
                updatedCredential.Id = existing.Id;
                // A null incoming secret means "keep the stored one": for example, an incoming
                // credential with Secret null whose type is stored with a secret is replaced by a
                // copy carrying the stored secret.
                if (credential.Secret == null)
                {
                    updatedCredential = credential with { Secret = existing.Credential.Secret };
                }
                // Remove followed by TryAdd under the same key replaces the dictionary entry with
                // the updated credential.
                dataProvider.Credentials.Remove(credential.CredentialType);
                dataProvider.Credentials.TryAdd(updatedCredential.CredentialType, updatedCredential);
            }
            else
            {
                // Credential types not already in the database are discarded, so Update cannot add
                // new credential types.
                dataProvider.Credentials.Remove(credential.CredentialType);
            }
            
        }

        // The provider is mapped together with the entity loaded above before being added or
        // updated.
        context.AddOrUpdate(dataProvider.ToDataModel(dataProviderFromDb));
        // Returns true only when the save wrote at least one row; a save with no changes gives
        // false.
        return 0 < await context.SaveChangesAsync(token);
    }
    /// <inheritdoc />
    public async Task<DataProviderDeletionResult> Delete(Guid id, CancellationToken token = default)
    {        
        using var context = _dbContextFactory.CreateContext();

        // Find and mark locations attached to this provider for deletion
        var locations = await context.LoadEntities<LocationDataModel, List<LocationDataModel>>(
                        async q => await q.Where(l => l.DataProviderId == id).ToListAsync(token));
        // Locations are marked before the provider is deleted and saved.
        await context.MarkLocationsForDeletion(locations);

        // Delete the data provider - removes it as the source for locations
        var dataToDelete = new DataProviderDataModel()
        {
            Id = id
        };

        // A stub holding only the Id is deleted, so the provider row is never loaded first.
        context.Delete(dataToDelete);
        var result = 0 < await context.SaveChangesAsync(token);     
        
        // Clean up orphaned buildings and report deleted locations
        await context.CleanupBuildings(token);
        // Both cleanups run after the save, whatever its result was.
        await context.CleanupImages(token);

        // The ids come from the locations loaded before the deletion, so they report what was
        // marked.
        var locationIds = locations.Select(l => l.Id).ToArray();
        return new DataProviderDeletionResult(result, locationIds);
    }
   
    /// <summary>
    /// deletes a list of data providers
    /// </summary>
    /// <param name="ids"></param>
    /// <param name="token"></param>
    /// <returns>locationIds of affected deleted rows</returns>
    public async Task<DataProviderDeletionResult> DeleteRange(Guid[] ids, CancellationToken token = default)
    {
        using var context = _dbContextFactory.CreateContext();
        // One Id-only stub per id; the locations query below skips rows whose DataProviderId is
        // null, which makes the Guid cast safe.
        var dataToDelete = ids.Select(id => new DataProviderDataModel() { Id = id }).ToList();

        // Find and mark locations attached to these providers for deletion
        var locations = await context.LoadEntities<LocationDataModel, List<LocationDataModel>>(
                        async q => await q.Where(l => l.DataProviderId != null && ids.Contains((Guid)l.DataProviderId)).ToListAsync(token));
        // Location ids are captured before the locations are marked.
        var locationIds = locations.Select(l => l.Id).ToArray();
        await context.MarkLocationsForDeletion(locations);
        
        // Delete the data providers
        context.DeleteRange(dataToDelete);
        // True when the save wrote at least one row for the providers or locations.
        var result = 0 < await context.SaveChangesAsync(token);
        
        // Clean up orphaned buildings and report deleted locations
        await context.CleanupBuildings(token);
        await context.CleanupImages(token);
        
        // The location ids are returned even when the save result is false.
        return new DataProviderDeletionResult(result, locationIds);
    }
   
    /// <inheritdoc/>
    public async Task<List<DataProviderCredential>> RegenerateCredentials(Guid dataProviderId, CancellationToken token = default)
    {
        using var context = _dbContextFactory.CreateContext();
        // An unknown id yields null, which the shared overload turns into an empty list without
        // saving.
        var dataProvider = await context.ExecuteQueryAsync<DataProviderDataModel, DataProvider>(
                               async x => await x.Where(y => y.Id == dataProviderId)
                                                 .Select(z => z.ToDataProvider()).FirstOrDefaultAsync(token));
        return await RegenerateCredentials(context, dataProvider, token);
    }

    /// <inheritdoc />
    public async Task<List<DataProviderCredential>> RegenerateCredentials(DataProvider? dataProvider, CancellationToken token = default)
    {
        // The existing credentials are taken from the passed object rather than reloaded, so that
        // object's Credentials decide what is updated, added or deleted.
        using var context = _dbContextFactory.CreateContext();
        return await RegenerateCredentials(context, dataProvider, token);
    }

    /// <inheritdoc />
    public async Task<bool> UpdateReferenceId(Guid dataProviderId, string referenceId, CancellationToken token = default)
    {
        using var context = _dbContextFactory.CreateContext();

        var dataModel = new DataProviderDataModel
        {
            Id = dataProviderId,
            ReferenceId = referenceId
        };

        context.SetValues(dataModel, x => x.ReferenceId);
        return 0 < await context.SaveChangesAsync(token);
    }

    #region Private Methods

    /// <summary>
    /// Regenerates Credentials, Returns because a regenerated password is in PlainText
    /// </summary>
    /// <param name="context"></param>
    /// <param name="dataProvider"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    private async Task<List<DataProviderCredential>> RegenerateCredentials(IDbContext context, DataProvider? dataProvider, CancellationToken token = default)
    {
        // With no provider, nothing is generated or saved.
        if (dataProvider == null)
        {
            return new List<DataProviderCredential>();
        }
        var credentialGenerator = GetCredentialGenerator(dataProvider.DataProviderType);
        // The generator returns fresh credentials; only the types listed in GeneratedTypes are
        // considered below.
        var newCredentials = await credentialGenerator.GenerateIngressCredentials(dataProvider, token);

        var updatedCredentials = new List<DataProviderCredentialDetailDataModel>();
        // Update any existing credentials, add updated credentials, and remove orphaned credentials
        foreach (var generatedType in credentialGenerator.GeneratedTypes)
        {
            // If several generated credentials share a type, only the first is used.
            var generatedCredential = newCredentials.FirstOrDefault(n => n.CredentialType == generatedType);
            dataProvider.Credentials.TryGetValue(generatedType, out var existing);
            // A type the generator no longer produces but the provider still has is deleted; a
            // type with neither a generated nor an existing credential is left alone.
            if (generatedCredential == null && existing != null)
            {
                // Orphaned credentials - remove them
                context.Delete(existing.ToDataModel(dataProvider));
            }
            else if (generatedCredential != null)
            {
                // A generated type with no stored credential is added as a new row.
                if (existing == null)
                {
                    // Generated credential that we don't currently have - add a new one to it 
                    var newCredential = generatedCredential.ToDataModel(dataProvider);
                    updatedCredentials.Add(newCredential);
                    context.AddOrUpdate(newCredential);
                }
                else
                {
                    // Update an existing value
                    var update = existing.ToDataModel(dataProvider);
                    // Need to add the key from the updated value before to Map
                    update.Key = generatedCredential.Key;
                    // Update the stored key and attach the updated secret to the update for database storage
                    update.Credential.Secret = generatedCredential.Secret;
                    // The existing row keeps its identity but takes the generated key and secret.
                    updatedCredentials.Add(update);
                    context.AddOrUpdate(update);
                }
            }
        }
        // All deletions, additions and updates are saved together in one call.
        await context.SaveChangesAsync(token);
        // The generated credentials are unencrypted and returned so they only need to use their version
        return updatedCredentials.Select(c => c.ToDataProviderCredential()).ToList();
    }

    private async Task<DataProvider> GetByIngressUserNameInternal(string userName, DataProviderType providerType)
    {
        // The user name is lowercased, so it is compared against stored keys in lowercase form.
        userName = userName.ToLowerInvariant();

        using var context = _dbContextFactory.CreateContext();
        // SingleOrDefaultAsync returns null when no provider of this type has an EngineToken
        // credential with this key, and throws if more than one does.
        var data = await context.ExecuteQueryAsync<DataProviderDataModel, DataProviderDataModel>(
            async query => await query
                                .Where(item => item.DataProviderTypeId == (short)providerType)
                                .SingleOrDefaultAsync(dpm => dpm.Credentials.Any(credential =>
                                                                                    string.Equals(credential.Key, userName)
                                                                                 && credential.CredentialTypeId == (int)CredentialType.EngineToken)));

        return data.ToDataProvider();
    }

    private static void SetCreationDetails(DataProvider? value)
    {
        if (value == null)
        {
            return;
        }

        // If only one of ModifiedBy and CreatedBy is set, both end up with that value; if neither
        // is set, both stay null.
        value.ModifiedBy ??= value.CreatedBy;
        value.CreatedBy ??= value.ModifiedBy;
        // CreatedDate is always overwritten with the current UTC time, discarding any value the
        // caller supplied.
        value.CreatedDate = DateTime.UtcNow;
    }

    private IDataProviderCredentialGenerator GetCredentialGenerator(DataProviderType dataProviderType)
    {
        // Provider types with no registered generator throw ArgumentException here, which stops
        // Create, Update and RegenerateCredentials before any database write.
        if (_credentialGenerators.TryGetValue(dataProviderType, out var generator)) return generator;
        throw new ArgumentException($"CredentialGenerator not set up for data provider type {dataProviderType}", nameof(dataProviderType));
    }


    #endregion Private Methods
}
