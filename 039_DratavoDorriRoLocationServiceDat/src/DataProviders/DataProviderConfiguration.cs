/*
 * Configures the Entity Framework Core model linking data providers, credential details and
 * credentials. Each provider must own its credentials, and each credential is tied to exactly one
 * credential detail. Both navigations load automatically whenever their owner is queried.
 */
using Microsoft.EntityFrameworkCore;

namespace Dratavo.DorriRo.LocationService.Database.Access.DataProviders;

internal static class DataProviderConfiguration
{
    public static void Configure(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<DataProviderDataModel>()
                    .HasMany(d => d.Credentials)
                    .WithOne()
                    .HasForeignKey(d => d.DataProviderId)
                    .IsRequired();

        // The foreign key sits on DataProviderCredentialDataModel, so a credential row cannot
        // exist without its detail row.
        modelBuilder.Entity<DataProviderCredentialDetailDataModel>()
                    .HasOne(e => e.Credential)
                    .WithOne()
                    .HasForeignKey<DataProviderCredentialDataModel>(e => e.DataProviderCredentialDetailId)
                    .IsRequired();

        modelBuilder.Entity<DataProviderDataModel>()
                    .Navigation(d => d.Credentials)
                    .AutoInclude();

        modelBuilder.Entity<DataProviderCredentialDetailDataModel>()
                    .Navigation(d => d.Credential)
                    .AutoInclude();

        // The primary key is the same column as the foreign key to the detail, so a detail has at
        // most one credential.
        modelBuilder.Entity<DataProviderCredentialDataModel>()
                    .HasKey(x => x.DataProviderCredentialDetailId);
    }
}
