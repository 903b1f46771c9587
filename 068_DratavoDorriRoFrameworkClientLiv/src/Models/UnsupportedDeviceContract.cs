/*
 * Declares no members, so serialized instances carry no fields.
 */
namespace Dratavo.DorriRo.Framework.Client.LiveSupport.Models;

public class UnsupportedDeviceContract
{
}
