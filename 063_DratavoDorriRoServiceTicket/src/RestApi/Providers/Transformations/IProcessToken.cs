/*
 * A single parameterless Execute step with no input or result.
 */
namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers.Transformations;

internal interface IProcessToken
{
    void Execute();
}
