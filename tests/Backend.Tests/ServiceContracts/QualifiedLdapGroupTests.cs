using Dratavo.DorriRo.Service.Contracts.Reporter;
using Xunit;

namespace Backend.Tests.ServiceContracts;

public class QualifiedLdapGroupTests
{
    [Theory]
    [InlineData("corp", "admins", "corp/admins")]
    [InlineData("", "admins", "admins")]
    public void QualifiedNameSplitsBackIntoItsParts(string connection, string group, string qualified)
    {
        Assert.Equal(qualified, new QualifiedLdapGroup(connection, group).ToString());

        var parsed = new QualifiedLdapGroup(qualified.Replace('/', '\\'));
        Assert.Equal((connection, group), (parsed.ConnectionName, parsed.GroupName));
    }

    [Fact]
    public void NamesWithSeparatorsOrAConnectionWithoutGroupAreRefused()
    {
        var error = Assert.Throws<ArgumentException>(() => new QualifiedLdapGroup("corp", "a/b"));
        Assert.Contains("separated by '/' or '\\'", error.Message);
        Assert.Throws<ArgumentException>(() => new QualifiedLdapGroup("corp", null));
    }
}
