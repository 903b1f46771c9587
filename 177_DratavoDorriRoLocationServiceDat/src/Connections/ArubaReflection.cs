/*
 * Builds and exposes the protobuf file descriptor that ArubaResponse reads its message descriptor
 * from. The static constructor runs once, on first use of the class. It decodes a base64-encoded
 * serialized descriptor and registers ArubaResponse with its parser and the property names
 * Subject, Data, Timestamp, CustomerId and MspId. Reflection-based tools such as JSON formatting
 * use this registration to map descriptor fields to properties.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.Connections;

using Google.Protobuf;
using System;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;
using pbr = Google.Protobuf.Reflection;
using scg = System.Collections.Generic;
/// <summary>Holder for reflection information generated from Aruba.proto</summary>
internal static class ArubaReflection {

  #region Descriptor
  private static pbr::FileDescriptor descriptor;
  public static pbr::FileDescriptor Descriptor {
    get { return descriptor; }
  }
  #endregion
  #region Messages
  static ArubaReflection() {
    // The pieces are joined before decoding, so splitting the base64 text across several literals
    // does not change the decoded bytes.
    byte[] descriptorData = global::System.Convert.FromBase64String(
        string.Concat(
          "CgtBcnViYS5wcm90bxJDU290aS5YU2lnaHQuTG9jYXRpb25TZXJ2aWNlLkRh",
          "dGFBZGFwdGVycy5BcnViYS5Qb3NpdGlvbi5Db25uZWN0aW9ucyJmCg1BcnVi",
          "YVJlc3BvbnNlEg8KB3N1YmplY3QYAiABKAkSDAoEZGF0YRgDIAEoDBIRCgl0",
          "aW1lc3RhbXAYBCABKAMSEwoLY3VzdG9tZXJfaWQYBSABKAkSDgoGbXNwX2lk",
          "GAYgASgJYgZwcm90bzM="));
    descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
        new pbr::FileDescriptor[] { },
        new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.Connections.ArubaResponse), global::Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.Connections.ArubaResponse.Parser, new[]{ "Subject", "Data", "Timestamp", "CustomerId", "MspId" }, null, null, null, null)
          }));
  }
  #endregion

}
