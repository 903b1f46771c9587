/*
 * Reuses every field of the fetch response unchanged, under a distinct message type.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.SupportRequest;

public class SupportRequestDashChangedEvent : SupportRequestFetchResponse {}
