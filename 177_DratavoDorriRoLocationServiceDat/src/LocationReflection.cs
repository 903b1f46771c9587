#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position {

  /// <summary>Holder for reflection information generated from location.proto</summary>
  internal static class LocationReflection {

    #region Descriptor
    /// <summary>File descriptor for location.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the field set by the static constructor, which the runtime runs before this getter
      // is first used.
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs once, before the first use of the class. If it throws, later uses of the type fail with
    /// TypeInitializationException.
    /// </summary>
    static LocationReflection() {
      // string.Concat joins the pieces into one Base64 text before decoding; the split points
      // carry no meaning and only the joined text is valid.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Cg5sb2NhdGlvbi5wcm90bxI3U290aS5YU2lnaHQuTG9jYXRpb25TZXJ2aWNl",
            "LkRhdGFBZGFwdGVycy5BcnViYS5Qb3NpdGlvbiIbCgttYWNfYWRkcmVzcxIM",
            "CgRhZGRyGAEgASgMIqABCg9pbmNvbWluZ19yZWNvcmQSEQoJdGltZXN0YW1w",
            "GAEgAigNElcKCXJhZGlvX21hYxgCIAIoCzJELlNvdGkuWFNpZ2h0LkxvY2F0",
            "aW9uU2VydmljZS5EYXRhQWRhcHRlcnMuQXJ1YmEuUG9zaXRpb24ubWFjX2Fk",
            "ZHJlc3MSEAoIcnNzaV92YWwYAyACKAUSDwoHY2hhbm5lbBgEIAEoDSLXBgoP",
            "c3RyZWFtX2xvY2F0aW9uEhYKDnN0YV9sb2NhdGlvbl94GAEgASgCEhYKDnN0",
            "YV9sb2NhdGlvbl95GAIgASgCEhMKC2Vycm9yX2xldmVsGAMgASgNEhoKEmhh",
            "c2hlZF9zdGFfZXRoX21hYxgHIAEoCRIUCgxnZW9mZW5jZV9pZHMYCCADKAkS",
            "WQoNbG9jX2FsZ29yaXRobRgJIAEoDjJCLlNvdGkuWFNpZ2h0LkxvY2F0aW9u",
            "U2VydmljZS5EYXRhQWRhcHRlcnMuQXJ1YmEuUG9zaXRpb24uYWxnb3JpdGht",
            "EhEKCWxvbmdpdHVkZRgLIAEoARIQCghsYXRpdHVkZRgMIAEoARIQCghhbHRp",
            "dHVkZRgNIAEoARJXCgR1bml0GA4gASgOMkkuU290aS5YU2lnaHQuTG9jYXRp",
            "b25TZXJ2aWNlLkRhdGFBZGFwdGVycy5BcnViYS5Qb3NpdGlvbi5tZWFzdXJl",
            "bWVudF91bml0ElkKC3N0YV9ldGhfbWFjGA8gAigLMkQuU290aS5YU2lnaHQu",
            "TG9jYXRpb25TZXJ2aWNlLkRhdGFBZGFwdGVycy5BcnViYS5Qb3NpdGlvbi5t",
            "YWNfYWRkcmVzcxIYChBjYW1wdXNfaWRfc3RyaW5nGBAgASgJEhoKEmJ1aWxk",
            "aW5nX2lkX3N0cmluZxgRIAEoCRIXCg9mbG9vcl9pZF9zdHJpbmcYEiABKAkS",
            "cgoLdGFyZ2V0X3R5cGUYEyABKA4ySC5Tb3RpLlhTaWdodC5Mb2NhdGlvblNl",
            "cnZpY2UuRGF0YUFkYXB0ZXJzLkFydWJhLlBvc2l0aW9uLnRhcmdldF9kZXZf",
            "dHlwZToTVEFSR0VUX1RZUEVfVU5LTk9XThISCgphc3NvY2lhdGVkGBQgASgI",
            "ElUKCGVycl9jb2RlGBUgASgOMkMuU290aS5YU2lnaHQuTG9jYXRpb25TZXJ2",
            "aWNlLkRhdGFBZGFwdGVycy5BcnViYS5Qb3NpdGlvbi5lcnJvcl9jb2RlElkK",
            "B3JlY29yZHMYFiADKAsySC5Tb3RpLlhTaWdodC5Mb2NhdGlvblNlcnZpY2Uu",
            "RGF0YUFkYXB0ZXJzLkFydWJhLlBvc2l0aW9uLmluY29taW5nX3JlY29yZCLD",
            "AgoWc3RyZWFtX2dlb2ZlbmNlX25vdGlmeRJbCg5nZW9mZW5jZV9ldmVudBgB",
            "IAEoDjJDLlNvdGkuWFNpZ2h0LkxvY2F0aW9uU2VydmljZS5EYXRhQWRhcHRl",
            "cnMuQXJ1YmEuUG9zaXRpb24uem9uZV9ldmVudBITCgtnZW9mZW5jZV9pZBgC",
            "IAEoDBIVCg1nZW9mZW5jZV9uYW1lGAMgASgJElkKC3N0YV9ldGhfbWFjGAQg",
            "ASgLMkQuU290aS5YU2lnaHQuTG9jYXRpb25TZXJ2aWNlLkRhdGFBZGFwdGVy",
            "cy5BcnViYS5Qb3NpdGlvbi5tYWNfYWRkcmVzcxISCgphc3NvY2lhdGVkGAUg",
            "ASgIEhUKCmR3ZWxsX3RpbWUYBiABKA06ATASGgoSaGFzaGVkX3N0YV9ldGhf",
            "bWFjGAcgASgJKm8KD3RhcmdldF9kZXZfdHlwZRIXChNUQVJHRVRfVFlQRV9V",
            "TktOT1dOEAASFwoTVEFSR0VUX1RZUEVfU1RBVElPThABEhMKD1RBUkdFVF9U",
            "WVBFX1RBRxACEhUKEVRBUkdFVF9UWVBFX1JPR1VFEAMqlAEKCWFsZ29yaXRo",
            "bRIbChdBTEdPUklUSE1fVFJJQU5HVUxBVElPThAAEhoKFkFMR09SSVRITV9B",
            "UF9QTEFDRU1FTlQQARIZChVBTEdPUklUSE1fQ0FMSUJSQVRJT04QAhIYChRB",
            "TEdPUklUSE1fRVNUSU1BVElPThADEhkKFUFMR09SSVRITV9MT1dfREVOU0lU",
            "WRAEKjQKEG1lYXN1cmVtZW50X3VuaXQSCgoGTUVURVJTEAASCAoERkVFVBAB",
            "EgoKBlBJWEVMUxACKvIBCgplcnJvcl9jb2RlEhcKE0VSUk9SX0NPREVfTk9f",
            "RVJST1IQABIVChFFUlJPUl9DT0RFXzBfUlNTSRABEhoKFkVSUk9SX0NPREVf",
            "T05MWV8xX1JTU0kQAhIaChZFUlJPUl9DT0RFX09OTFlfMl9SU1NJEAMSGwoX",
            "RVJST1JfQ09ERV9SU1NJX1FVQUxJVFkQBBIhCh1FUlJPUl9DT0RFX1JTU0lf",
            "T0xEX1RJTUVTVEFNUBAIEiMKH0VSUk9SX0NPREVfUlNTSV9DTE9TRV9USU1F",
            "U1RBTVAQEBIXChFFUlJPUl9DT0RFX0xFR0FDWRD//z8qJwoKem9uZV9ldmVu",
            "dBILCgdaT05FX0lOEAASDAoIWk9ORV9PVVQQAQ=="));
      // The empty array means the descriptor depends on no other file descriptors. The five enum
      // types and the four message entries are matched to descriptor entries by position, so their
      // order must follow the descriptor. Each message entry gives its parser and property names,
      // one per field in field order; the null arguments mean there are no extensions, oneofs,
      // nested enums or nested message types.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.target_dev_type), typeof(global::Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.algorithm), typeof(global::Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.measurement_unit), typeof(global::Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.error_code), typeof(global::Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.zone_event), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.mac_address), global::Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.mac_address.Parser, new[]{ "Addr" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.incoming_record), global::Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.incoming_record.Parser, new[]{ "Timestamp", "RadioMac", "RssiVal", "Channel" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.stream_location), global::Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.stream_location.Parser, new[]{ "StaLocationX", "StaLocationY", "ErrorLevel", "HashedStaEthMac", "GeofenceIds", "LocAlgorithm", "Longitude", "Latitude", "Altitude", "Unit", "StaEthMac", "CampusIdString", "BuildingIdString", "FloorIdString", "TargetType", "Associated", "ErrCode", "Records" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.stream_geofence_notify), global::Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.stream_geofence_notify.Parser, new[]{ "GeofenceEvent", "GeofenceId", "GeofenceName", "StaEthMac", "Associated", "DwellTime", "HashedStaEthMac" }, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
