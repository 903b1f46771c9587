/*
 * Maps one TransformParameter to another of the same type, so the output of one call can feed the
 * next.
 */
namespace Dratavo.DorriRo.Service.Ticket.RestApi.Providers.Transformations;

public interface ITransformer
{
    TransformParameter Transform(TransformParameter transformParameter);
}
