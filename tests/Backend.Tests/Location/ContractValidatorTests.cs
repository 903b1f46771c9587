using Dratavo.DorriRo.LocationService.Framework.Contracts;
using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using FluentValidation;
using FluentValidation.Validators;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Backend.Tests.Location;

public class ContractValidatorTests
{
    private sealed class Unique<T> : AsyncPropertyValidator<T, string>
    {
        public override string Name => "Unique";

        public override Task<bool> IsValidAsync(ValidationContext<T> context, string value, CancellationToken cancellation) =>
            Task.FromResult(value != "taken");
    }

    private static IServiceProvider Validators()
    {
        var services = new ServiceCollection();
        services.AddSingleton<IAsyncPropertyValidator<DataProvider, string>, Unique<DataProvider>>();
        services.AddSingleton<IAsyncPropertyValidator<AccessPointValidationModel, string>, Unique<AccessPointValidationModel>>();
        services.AddSingleton<IAsyncPropertyValidator<BssIdInfoValidationModel, string>, Unique<BssIdInfoValidationModel>>();
        services.AddValidators();
        return services.BuildServiceProvider();
    }

    private static DataProvider Provider(string name, string url, string secret)
    {
        var user = Guid.NewGuid();
        return new DataProvider(name, null, default, url, new() { [CredentialType.EgressApiKey] = new(CredentialType.EgressApiKey, "key", secret) })
        {
            CreatedBy = user,
            ModifiedBy = user
        };
    }

    [Fact]
    public async Task Data_provider_needs_a_unique_name_an_http_url_and_a_secret()
    {
        var validator = Validators().GetRequiredService<IValidator<DataProvider>>();

        Assert.True((await validator.ValidateAsync(Provider("Cloud", "https://vendor.example/api", "s3cret"))).IsValid);
        Assert.False((await validator.ValidateAsync(Provider("taken", "https://vendor.example/api", "s3cret"))).IsValid);
        Assert.Contains((await validator.ValidateAsync(Provider("Cloud", "ftp://vendor.example", "s3cret"))).Errors, e => e.ErrorCode == "URLValidator");
        Assert.Contains((await validator.ValidateAsync(Provider("Cloud", "https://vendor.example/api", ""))).Errors, e => e.ErrorCode == "CredentialValidator");
        var noCreator = Provider("Cloud", "https://vendor.example/api", "s3cret");
        noCreator.CreatedBy = null;
        Assert.Equal("Created By must be specified", Assert.Single((await validator.ValidateAsync(noCreator)).Errors, e => e.PropertyName == "CreatedBy").ErrorMessage);
    }

    [Fact]
    public async Task Access_point_needs_a_name_and_distinct_valid_bssids()
    {
        var validator = Validators().GetRequiredService<IValidator<AccessPointValidationModel>>();
        AccessPointValidationModel Model(params string[] bssIds)
        {
            var user = Guid.NewGuid();
            var ap = new AccessPoint { Name = "Lobby", BssIds = [.. bssIds.Select(b => BssIdInfo.CreateUserCreatedBssId(b, "corp"))], CreatedBy = user, ModifiedBy = user };
            var model = new AccessPointValidationModel(ap, null) { CreatedBy = user, ModifiedBy = user };
            model.BssIdValidationModels.ForEach(b => { b.CreatedBy = user; b.ModifiedBy = user; });
            return model;
        }

        Assert.True((await validator.ValidateAsync(Model("00:11:22:33:44:55"))).IsValid);
        Assert.False((await validator.ValidateAsync(Model("00:11:22:33:44:55", "00:11:22:33:44:55"))).IsValid);
        Assert.False((await validator.ValidateAsync(Model("not-a-mac"))).IsValid);
        Assert.False((await validator.ValidateAsync(Model())).IsValid);
    }
}
