using System.Globalization;
using Dratavo.Api.Metadata.DataRetrieval;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.WebUtilities;
using Xunit;

namespace Backend.Tests.ApiMetadata;

public class DataRetrievalTests
{
    private static DefaultModelBindingContext Bind(string query)
    {
        var context = new DefaultModelBindingContext
        {
            ModelMetadata = new EmptyModelMetadataProvider().GetMetadataForType(typeof(DataRetrievalOptions)),
            ModelState = new ModelStateDictionary(),
            ValueProvider = new QueryStringValueProvider(BindingSource.Query,
                new QueryCollection(QueryHelpers.ParseQuery(query)), CultureInfo.InvariantCulture),
        };
        new DataRetrievalOptionsModelBinder().BindModelAsync(context).GetAwaiter().GetResult();
        return context;
    }

    [Fact]
    public void BinderParsesSkipTakeAndOrderFromQuery()
    {
        var options = (DataRetrievalOptions)Bind("?skip=0&take=10&order=serialNumber, model-").Result.Model;

        Assert.Equal(0, options.Skip);
        Assert.Equal(10, options.Take);
        Assert.Equal(new[] { ("serialNumber", false), ("model", true) }, options.Order.Select(x => (x.By, x.Descending)));
    }

    [Fact]
    public void BinderRejectsNonNumericTakeAndLeavesModelUnboundWithoutQuery()
    {
        var invalid = Bind("?take=ten");
        Assert.False(invalid.Result.IsModelSet);
        Assert.False(invalid.ModelState.IsValid);

        Assert.False(Bind("?filter=x").Result.IsModelSet);
    }

    private record Device(string Model, Inner Info, DayOfWeek Day);
    private record Inner(int Rank);

    [Fact]
    public void OrdersByDottedPathsThenDescendingAndEnumsByName()
    {
        var devices = new[] { new Device("b", new Inner(1), DayOfWeek.Monday), new Device("a", new Inner(2), DayOfWeek.Sunday), new Device("a", new Inner(3), DayOfWeek.Friday) };

        var byModelThenRank = devices.OrderMultipleBy(new Dictionary<string, bool> { ["model"] = false, ["info.rank"] = true });
        Assert.Equal(new[] { 3, 2, 1 }, byModelThenRank.Select(x => x.Info.Rank));
        Assert.Equal(new[] { DayOfWeek.Friday, DayOfWeek.Monday, DayOfWeek.Sunday }, devices.OrderBy("day").Select(x => x.Day));
    }

    [Fact]
    public void OrderingRejectsUnknownPropertyAndNonScalarKey()
    {
        var devices = new[] { new Device("a", new Inner(1), DayOfWeek.Monday) };

        Assert.Throws<ArgumentException>(() => devices.OrderBy("serial", true));
        Assert.Throws<ArgumentException>(() => devices.OrderBy("info", false));
    }
}
