/*
 * Android contract for the work-profile kind: it builds on DeviceAndroidPlus and sets
 * DeviceKind.AndroidForWork in its constructor. It adds the AndroidForWork profile details,
 * Bluetooth MAC and build strings, the cellular technology, the account type, a nullable ELM
 * status and a sequence of user identities.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
	using Dratavo.MobiControl.Enums;
	
    [DataContract(Namespace = "http://mdm.example/schemas/mobicontrol/deviceinformationmanagement/codegeneration/dataaccess/contracts")]
    public class DeviceAndroidForWork : DeviceAndroidPlus
    {
        public DeviceAndroidForWork()
        {
            Kind = DeviceKind.AndroidForWork;
        }
      	[DataMember]
		public AndroidForWork AndroidForWork {get;set;}

		[DataMember]
		public string BluetoothMACAddress {get;set;}

		[DataMember]
		public string BuildVersion {get;set;}

		[DataMember]
		public CellTechnologyType CellularTechnology {get;set;}

		[DataMember]
		public IEnumerable<DeviceUserIdentity> UserIdentities {get;set;}

		[DataMember]
		public AndroidAccountType AndroidAccountType {get;set;}

		[DataMember]
		public DeviceElmStatus? ElmStatus {get;set;}
    }
}
