using System.Diagnostics.CodeAnalysis;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.Database.Access.DataProviders;


internal static class DataProviderExtensions
{
    /// <summary>
    /// Convert data provider model to <see cref="DataProviderDataModel"/>.
    /// </summary>
    /// <param name="model">The object to be mapped.</param>
    /// <param name="dataProvider">The <see cref="DataProviderDataModel"/> which the model will be mapped into.</param>
    /// <returns>A <see cref="DataProviderDataModel"/> instance built using the model.</returns>
    public static DataProviderDataModel ToDataModel(this DataProvider model, DataProviderDataModel? dataProvider = null)
    {
        var result = CreateBasicDataProviderModel(model, dataProvider);
        result.Id = model.Id;
        // A null modifier becomes the default value of its type.
        result.ModifiedBy = model.ModifiedBy.GetValueOrDefault();

        if (dataProvider is null)
        {
            result.CreatedBy = model.CreatedBy.GetValueOrDefault();
        }
        else
        {
            // On update the creator always comes from the stored record, whatever the model
            // carries.
            result.CreatedBy = dataProvider.CreatedBy;
        }

        return result;
    }

    /// <summary>
    /// Convert data provider credential detail to <see cref="DataProviderCredentialDetailDataModel"/>.
    /// </summary>
    /// <param name="credential">The detail object to be mapped.</param>
    /// <param name="dataProvider">The parent <see cref="DataProvider"/> of the <paramref name="credential" />.</param>
    /// <returns>A <see cref="DataProviderCredentialDetailDataModel"/> instance built using the model.</returns>
    public static DataProviderCredentialDetailDataModel ToDataModel(this DataProviderCredential credential, DataProvider dataProvider)
    {
        var defaultModel = new DataProviderCredentialDetailDataModel();
        // This is read once, so every field that falls back to it gets the same instant.
        var defaultDate = DateTime.UtcNow;

        return new DataProviderCredentialDetailDataModel
        {
            Id = credential.Id,
            CredentialTypeId = (short)credential.CredentialType,
            Key = credential.Key,
            Credential = new() { Secret = credential.Secret, DataProviderCredentialDetailId = credential.Id },
            DataProviderId = dataProvider.Id,
            CreatedBy = credential.CreatedBy ?? dataProvider.CreatedBy ?? defaultModel.CreatedBy,
            CreatedDate = credential.CreatedDate != default ? credential.CreatedDate : dataProvider.CreatedDate == default ? defaultDate : dataProvider.CreatedDate,
            ModifiedBy = credential.ModifiedBy ?? dataProvider.ModifiedBy ?? defaultModel.ModifiedBy,
        };
    }

    /// <summary>
    /// Create a <see cref="DataProvider"/> model from the basic information inside the data model.
    /// </summary>
    /// <param name="data">The data model with dataprovider information.</param>
    /// <returns>A <see cref="DataProviderDataModel"/> with only the main dataprovider information.</returns>
    [return: NotNullIfNotNull(nameof(data))]
    public static DataProvider? ToDataProvider(this DataProviderDataModel? data)
    {
        if (data is null)
        {
            // A null input gives a null result, as the NotNullIfNotNull attribute declares.
            return default;
        }

        return new DataProvider(
                       data.Name,
                       data.Description,
                       (DataProviderType)data.DataProviderTypeId,
                       data.Url,
                       data.Credentials?.Select(c => c.ToDataProviderCredential()).ToDictionary(k => k.CredentialType, c => c) ?? [])
        {
            Id = data.Id,
            CreatedBy = data.CreatedBy,
            CreatedDate = data.CreatedDate,
            ModifiedBy = data.ModifiedBy,
            ValidFrom = data.ValidFrom
        };
    }

    /// <summary>
    /// Create a <see cref="DataProviderCredential"/> model from the basic information inside the data detail model.
    /// </summary>
    /// <param name="data">The data detail model with dataprovider credential information.</param>
    /// <returns>A <see cref="DataProviderCredential"/> with only the main dataprovider detail credential information.</returns>
    public static DataProviderCredential ToDataProviderCredential(this DataProviderCredentialDetailDataModel data)
    {
        return new DataProviderCredential(data.ToCredentialType(), data.Key, data.Credential.Secret)
        {
            Id = data.Id,
            CreatedBy = data.CreatedBy,
            CreatedDate = data.CreatedDate,
            ModifiedBy = data.ModifiedBy,
            ValidFrom = data.ValidFrom
        };
    }

    /// <summary>
    /// Reads the stored credential type id as its <see cref="CredentialType"/>.
    /// </summary>
    public static CredentialType ToCredentialType(this DataProviderCredentialDetailDataModel data) => (CredentialType)data.CredentialTypeId;

    /// <summary>
    /// Creates a basic data provider model from the provided model, updating an existing data provider if provided.
    /// </summary>
    /// <param name="model">The data provider model to map from.</param>
    /// <param name="original">An optional original data provider data model to update.</param>
    /// <returns>The created or updated data provider data model.</returns>
    private static DataProviderDataModel CreateBasicDataProviderModel(DataProvider model, DataProviderDataModel? original = null)
    {
        // When an original is given it is changed in place and returned, not copied.
        var result = original ?? new DataProviderDataModel();
        result.Id = model.Id;
        result.Name = model.Name;
        // A null description keeps the value already held, so an update cannot clear it this way.
        result.Description = model.Description ?? result.Description;
        result.DataProviderTypeId = (short)model.DataProviderType;
        // All trailing slashes are removed, so "a/b//" is stored as "a/b".
        result.Url = model.Url.TrimEnd('/');
        // With no stored credentials to merge into, the incoming set is taken as a whole.
        if (original?.Credentials is null)
        {
            result.Credentials = [.. model.Credentials.Values.Select(c => c.ToDataModel(model))];
        }
        else
        {
            // Each credential is mapped against the stored provider, so missing creator or
            // modifier values fall back to the stored record rather than to the incoming one.
            var credentialsToUpdate = model.Credentials.Values.Select(c => c.ToDataModel(original.ToDataProvider()!)).ToList();
            var baseCredentials = original.Credentials.ToList();
            foreach (var credential in credentialsToUpdate)
            {
                // Credentials are matched by Id only. An incoming credential with no stored match
                // is skipped, and stored credentials not sent in the model stay as they are.
                var index = baseCredentials.FindIndex(c => c.Id == credential.Id);
                if (index == -1)
                {
                    continue;
                }

                baseCredentials[index] = credential;
            }

            result.Credentials = baseCredentials;
        }

        return result;
    }
}
