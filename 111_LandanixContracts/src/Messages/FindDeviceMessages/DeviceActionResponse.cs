/*
 * Response type that adds no members to HuntBaseMessage.
 */
namespace Landanix.Contracts.Messages.FindDeviceMessages
{
    record DeviceActionResponse : HuntBaseMessage { }

}
