/*
 * Message body with no fields of its own.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.User;

public class UserGetAllRegisteredRequest : MellerexMessage { }
