/*
 * Defines a protobuf message for one telemetry report, plus its nested single-value sensor
 * messages, on the Google.Protobuf runtime. Parsing enters through MergeFrom(CodedInputStream),
 * which passes the stream to InternalMergeFrom. That loop reads one tag at a time and fills the
 * matching field, creating sub-messages on first use and keeping unrecognised tags in
 * _unknownFields. CalculateSize walks the same fields in field-number order and skips proto3
 * defaults: null sub-messages, zero numbers and empty bytes. MergeFrom(IOTTelemetry) combines two
 * in-memory messages under the same skip-defaults rule, merging sub-messages recursively instead
 * of replacing them.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose {

  #region Messages
  public sealed partial class IOTTelemetry : pb::IMessage<IOTTelemetry>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Returns the exact number of bytes this message takes on the wire. Each present field costs
    /// its tag bytes plus its encoded body. ComputeMessageSize covers a sub-message's length prefix
    /// as well as its body. Absent sub-messages, zero scalars and an empty payload add nothing, in
    /// line with what proto3 writes.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1201:Elements should appear in the correct order", Justification = "Generated code.")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Starting at 0 means a message with every field at its default and no unknown fields has
      // size 0 and encodes to no bytes at all.
      int size = 0;
      if (deviceInfo_ != null) {
        // The constant 1 is the tag size. Field 1 with the length-delimited wire type gives tag (1
        // << 3) | 2 = 10, which fits in one varint byte. Every field numbered 1 to 15 has a
        // one-byte tag.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(DeviceInfo);
      }
      if (detectedPosition_ != null) {
        // DetectedPosition and PlacedPosition share the DevicePosition type but are separate
        // fields, 2 and 3, so each is sized on its own.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(DetectedPosition);
      }
      if (placedPosition_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(PlacedPosition);
      }
      if (location_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Location);
      }
      if (temperature_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Temperature);
      }
      if (accelerometer_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Accelerometer);
      }
      if (illuminance_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Illuminance);
      }
      // The check is on the value itself, not a presence flag. An RTC time of exactly 0 is treated
      // as unset and costs nothing. Tag 64 is field 8 with the varint wire type.
      if (DeviceRtcTime != 0L) {
        size += 1 + pb::CodedOutputStream.ComputeInt64Size(DeviceRtcTime);
      }
      if (battery_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Battery);
      }
      if (lastUserAction_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(LastUserAction);
      }
      if (iBeacon_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(IBeacon);
      }
      if (eddyStone_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(EddyStone);
      }
      // RawHeader is a varint int32. A negative value is sign-extended and takes 10 bytes, while a
      // value such as 300 takes 2 bytes plus the 1-byte tag.
      if (RawHeader != 0) {
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(RawHeader);
      }
      // An empty payload is skipped. ComputeBytesSize counts the length prefix plus the bytes, so
      // a 5-byte payload adds 1 + 1 + 5 = 7.
      if (RawPayload.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeBytesSize(RawPayload);
      }
      // From field 16 on, the tag needs two bytes. (16 << 3) | 0 = 128 is above 127, so its varint
      // spills into a second byte. That is why these entries add 2 instead of 1.
      if (SequenceNum != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(SequenceNum);
      }
      // PirTrigger is field 17, tag (17 << 3) | 2 = 138, which also needs a two-byte tag.
      if (pirTrigger_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(PirTrigger);
      }
      if (airPressure_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(AirPressure);
      }
      if (vendorInfo_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(VendorInfo);
      }
      if (ccxData_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(CcxData);
      }
      if (tpData_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(TpData);
      }
      if (humidity_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(Humidity);
      }
      if (airQuality_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(AirQuality);
      }
      if (carbonEmissions_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(CarbonEmissions);
      }
      if (ambientLight_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(AmbientLight);
      }
      if (voltage_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(Voltage);
      }
      if (illumSolarCell_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(IllumSolarCell);
      }
      if (illumSensor_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(IllumSensor);
      }
      if (occupancyStatus_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(OccupancyStatus);
      }
      if (magnetContact_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(MagnetContact);
      }
      // Field 31 as a varint gives tag 248, still two bytes. As with RawHeader, a negative value
      // encodes as 10 bytes.
      if (MaxDetectedRssi != 0) {
        size += 2 + pb::CodedOutputStream.ComputeInt32Size(MaxDetectedRssi);
      }
      if (pushButton_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(PushButton);
      }
      if (indoorAirQuality_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(IndoorAirQuality);
      }
      if (tvoc_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(Tvoc);
      }
      if (ambientNoise_ != null) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(AmbientNoise);
      }
      // Unknown fields kept from parsing are counted so they survive re-serialization and the
      // total matches the written output.
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// Folds another in-memory message into this one, field by field. A sub-message present in
    /// other is merged into this message's own instance, created first if null, so values already
    /// set inside it stay unless other overrides them. Scalars and bytes are copied only when other
    /// holds a non-default value, so a zero in other never clears a value here. A null other is a
    /// no-op.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1201:Elements should appear in the correct order", Justification = "Generated code.")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(IOTTelemetry other) {
      if (other == null) {
        return;
      }
      if (other.deviceInfo_ != null) {
        // Creating an empty instance and merging into it gives this message its own DeviceInfo
        // object, instead of holding a reference to the one inside other.
        if (deviceInfo_ == null) {
          DeviceInfo = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.DeviceInfo();
        }
        DeviceInfo.MergeFrom(other.DeviceInfo);
      }
      if (other.detectedPosition_ != null) {
        if (detectedPosition_ == null) {
          DetectedPosition = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.DevicePosition();
        }
        DetectedPosition.MergeFrom(other.DetectedPosition);
      }
      if (other.placedPosition_ != null) {
        if (placedPosition_ == null) {
          PlacedPosition = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.DevicePosition();
        }
        PlacedPosition.MergeFrom(other.PlacedPosition);
      }
      if (other.location_ != null) {
        if (location_ == null) {
          Location = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Location();
        }
        Location.MergeFrom(other.Location);
      }
      if (other.temperature_ != null) {
        if (temperature_ == null) {
          Temperature = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.Temperature();
        }
        Temperature.MergeFrom(other.Temperature);
      }
      if (other.accelerometer_ != null) {
        if (accelerometer_ == null) {
          Accelerometer = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.Accelerometer();
        }
        Accelerometer.MergeFrom(other.Accelerometer);
      }
      if (other.illuminance_ != null) {
        if (illuminance_ == null) {
          Illuminance = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.Illuminance();
        }
        Illuminance.MergeFrom(other.Illuminance);
      }
      // Example: if this message has DeviceRtcTime 500 and other has 0, the result keeps 500. If
      // other has 700, the result is 700.
      if (other.DeviceRtcTime != 0L) {
        DeviceRtcTime = other.DeviceRtcTime;
      }
      if (other.battery_ != null) {
        if (battery_ == null) {
          Battery = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.Battery();
        }
        Battery.MergeFrom(other.Battery);
      }
      if (other.lastUserAction_ != null) {
        if (lastUserAction_ == null) {
          LastUserAction = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.LastUserAction();
        }
        LastUserAction.MergeFrom(other.LastUserAction);
      }
      if (other.iBeacon_ != null) {
        if (iBeacon_ == null) {
          IBeacon = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.iBeacon();
        }
        IBeacon.MergeFrom(other.IBeacon);
      }
      if (other.eddyStone_ != null) {
        if (eddyStone_ == null) {
          EddyStone = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.Eddystone();
        }
        EddyStone.MergeFrom(other.EddyStone);
      }
      if (other.RawHeader != 0) {
        RawHeader = other.RawHeader;
      }
      // This is a length check, not a null check. An empty ByteString counts as unset, so it never
      // overwrites a non-empty payload here.
      if (other.RawPayload.Length != 0) {
        RawPayload = other.RawPayload;
      }
      if (other.SequenceNum != 0) {
        // SequenceNum follows the same rule, so a sequence number of 0 in other cannot reset the
        // one held here.
        SequenceNum = other.SequenceNum;
      }
      if (other.pirTrigger_ != null) {
        if (pirTrigger_ == null) {
          PirTrigger = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.PIRTrigger();
        }
        PirTrigger.MergeFrom(other.PirTrigger);
      }
      if (other.airPressure_ != null) {
        if (airPressure_ == null) {
          AirPressure = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.AirPressure();
        }
        AirPressure.MergeFrom(other.AirPressure);
      }
      if (other.vendorInfo_ != null) {
        if (vendorInfo_ == null) {
          VendorInfo = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.VendorInfo();
        }
        VendorInfo.MergeFrom(other.VendorInfo);
      }
      // CcxData is typed with CCXData from the enclosing namespace, like the first four
      // sub-messages, rather than a type nested in IOTTelemetry.Types.
      if (other.ccxData_ != null) {
        if (ccxData_ == null) {
          CcxData = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData();
        }
        CcxData.MergeFrom(other.CcxData);
      }
      if (other.tpData_ != null) {
        if (tpData_ == null) {
          TpData = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.TPData();
        }
        TpData.MergeFrom(other.TpData);
      }
      if (other.humidity_ != null) {
        if (humidity_ == null) {
          Humidity = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.Humidity();
        }
        Humidity.MergeFrom(other.Humidity);
      }
      if (other.airQuality_ != null) {
        if (airQuality_ == null) {
          AirQuality = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.AirQuality();
        }
        AirQuality.MergeFrom(other.AirQuality);
      }
      if (other.carbonEmissions_ != null) {
        if (carbonEmissions_ == null) {
          CarbonEmissions = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.CarbonEmissions();
        }
        CarbonEmissions.MergeFrom(other.CarbonEmissions);
      }
      if (other.ambientLight_ != null) {
        if (ambientLight_ == null) {
          AmbientLight = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.AmbientLight();
        }
        AmbientLight.MergeFrom(other.AmbientLight);
      }
      if (other.voltage_ != null) {
        if (voltage_ == null) {
          Voltage = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.Voltage();
        }
        Voltage.MergeFrom(other.Voltage);
      }
      if (other.illumSolarCell_ != null) {
        if (illumSolarCell_ == null) {
          IllumSolarCell = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.IllumSolarCell();
        }
        IllumSolarCell.MergeFrom(other.IllumSolarCell);
      }
      if (other.illumSensor_ != null) {
        if (illumSensor_ == null) {
          IllumSensor = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.IllumSensor();
        }
        IllumSensor.MergeFrom(other.IllumSensor);
      }
      if (other.occupancyStatus_ != null) {
        if (occupancyStatus_ == null) {
          OccupancyStatus = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.OccupancyStatus();
        }
        OccupancyStatus.MergeFrom(other.OccupancyStatus);
      }
      if (other.magnetContact_ != null) {
        if (magnetContact_ == null) {
          MagnetContact = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.MagnetContact();
        }
        MagnetContact.MergeFrom(other.MagnetContact);
      }
      // The same rule applies to MaxDetectedRssi: only a non-zero value in other replaces the
      // current one.
      if (other.MaxDetectedRssi != 0) {
        MaxDetectedRssi = other.MaxDetectedRssi;
      }
      if (other.pushButton_ != null) {
        if (pushButton_ == null) {
          PushButton = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.PushButton();
        }
        PushButton.MergeFrom(other.PushButton);
      }
      if (other.indoorAirQuality_ != null) {
        if (indoorAirQuality_ == null) {
          IndoorAirQuality = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.IndoorAirQuality();
        }
        IndoorAirQuality.MergeFrom(other.IndoorAirQuality);
      }
      if (other.tvoc_ != null) {
        if (tvoc_ == null) {
          Tvoc = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.TVOC();
        }
        Tvoc.MergeFrom(other.Tvoc);
      }
      if (other.ambientNoise_ != null) {
        if (ambientNoise_ == null) {
          AmbientNoise = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.AmbientNoise();
        }
        AmbientNoise.MergeFrom(other.AmbientNoise);
      }
      // Unknown fields from both sides are combined, so tags that neither message recognises are
      // carried forward rather than dropped.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Parses from a coded stream by handing it to ReadRawMessage, which drives InternalMergeFrom
    /// below. Parsing merges into existing state, so calling it on a populated message combines old
    /// and new values instead of starting fresh.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1201:Elements should appear in the correct order", Justification = "Generated code.")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    /// <summary>
    /// Main decode loop. Each pass reads one tag and switches on its full value, field number and
    /// wire type together. A known field sent with an unexpected wire type therefore falls to
    /// default and is stored as unknown instead of being misread.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1201:Elements should appear in the correct order", Justification = "Generated code.")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 when the input, or the current length-limited sub-message, is exhausted,
      // and that ends the loop.
      while ((tag = input.ReadTag()) != 0) {
        // An end-group tag can only appear when this message is read as a group. Returning here
        // hands control back to the enclosing reader.
        if (pb::WireFormat.IsEndGroupTag(tag)) {
          return;
        }
        switch(tag) {
          default:
            // Any tag not listed below is copied into _unknownFields, so CalculateSize and
            // serialization keep it.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // Repeated occurrences of tag 10 merge into the same DeviceInfo instead of replacing
            // it, as protobuf requires for embedded messages. ReadMessage reads the length prefix
            // and limits parsing to that many bytes.
            if (deviceInfo_ == null) {
              DeviceInfo = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.DeviceInfo();
            }
            input.ReadMessage(DeviceInfo);
            break;
          }
          case 18: {
            // Tags 18 and 26 both build DevicePosition objects, but each goes into its own field
            // instance.
            if (detectedPosition_ == null) {
              DetectedPosition = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.DevicePosition();
            }
            input.ReadMessage(DetectedPosition);
            break;
          }
          case 26: {
            if (placedPosition_ == null) {
              PlacedPosition = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.DevicePosition();
            }
            input.ReadMessage(PlacedPosition);
            break;
          }
          case 34: {
            if (location_ == null) {
              Location = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.Location();
            }
            input.ReadMessage(Location);
            break;
          }
          case 42: {
            if (temperature_ == null) {
              Temperature = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.Temperature();
            }
            input.ReadMessage(Temperature);
            break;
          }
          case 50: {
            if (accelerometer_ == null) {
              Accelerometer = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.Accelerometer();
            }
            input.ReadMessage(Accelerometer);
            break;
          }
          case 58: {
            if (illuminance_ == null) {
              Illuminance = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.Illuminance();
            }
            input.ReadMessage(Illuminance);
            break;
          }
          case 64: {
            // Tag 64 is field 8 as a varint. For scalars, the last occurrence on the wire wins.
            DeviceRtcTime = input.ReadInt64();
            break;
          }
          case 82: {
            if (battery_ == null) {
              Battery = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.Battery();
            }
            input.ReadMessage(Battery);
            break;
          }
          case 90: {
            if (lastUserAction_ == null) {
              LastUserAction = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.LastUserAction();
            }
            input.ReadMessage(LastUserAction);
            break;
          }
          case 98: {
            if (iBeacon_ == null) {
              IBeacon = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.iBeacon();
            }
            input.ReadMessage(IBeacon);
            break;
          }
          case 106: {
            if (eddyStone_ == null) {
              EddyStone = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.Eddystone();
            }
            input.ReadMessage(EddyStone);
            break;
          }
          case 112: {
            // Tag 112 is field 14 as a varint. ReadInt32 keeps the low 32 bits of the varint,
            // which is how a negative value written as 10 bytes comes back intact.
            RawHeader = input.ReadInt32();
            break;
          }
          case 122: {
            // Tag 122 is field 15, length-delimited: a length varint followed by that many bytes,
            // returned as a ByteString.
            RawPayload = input.ReadBytes();
            break;
          }
          case 128: {
            // Tag 128 is field 16 as a varint. It is the first two-byte tag, matching the 2 added
            // in CalculateSize.
            SequenceNum = input.ReadInt32();
            break;
          }
          case 138: {
            if (pirTrigger_ == null) {
              PirTrigger = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.PIRTrigger();
            }
            input.ReadMessage(PirTrigger);
            break;
          }
          case 146: {
            if (airPressure_ == null) {
              AirPressure = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.AirPressure();
            }
            input.ReadMessage(AirPressure);
            break;
          }
          case 154: {
            if (vendorInfo_ == null) {
              VendorInfo = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.VendorInfo();
            }
            input.ReadMessage(VendorInfo);
            break;
          }
          case 162: {
            // As with every sub-message case, a second occurrence merges into the instance created
            // by the first.
            if (ccxData_ == null) {
              CcxData = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.CCXData();
            }
            input.ReadMessage(CcxData);
            break;
          }
          case 170: {
            if (tpData_ == null) {
              TpData = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.TPData();
            }
            input.ReadMessage(TpData);
            break;
          }
          case 178: {
            if (humidity_ == null) {
              Humidity = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.Humidity();
            }
            input.ReadMessage(Humidity);
            break;
          }
          case 186: {
            if (airQuality_ == null) {
              AirQuality = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.AirQuality();
            }
            input.ReadMessage(AirQuality);
            break;
          }
          case 194: {
            if (carbonEmissions_ == null) {
              CarbonEmissions = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.CarbonEmissions();
            }
            input.ReadMessage(CarbonEmissions);
            break;
          }
          case 202: {
            if (ambientLight_ == null) {
              AmbientLight = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.AmbientLight();
            }
            input.ReadMessage(AmbientLight);
            break;
          }
          case 210: {
            if (voltage_ == null) {
              Voltage = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.Voltage();
            }
            input.ReadMessage(Voltage);
            break;
          }
          case 218: {
            if (illumSolarCell_ == null) {
              IllumSolarCell = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.IllumSolarCell();
            }
            input.ReadMessage(IllumSolarCell);
            break;
          }
          case 226: {
            if (illumSensor_ == null) {
              IllumSensor = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.IllumSensor();
            }
            input.ReadMessage(IllumSensor);
            break;
          }
          case 234: {
            if (occupancyStatus_ == null) {
              OccupancyStatus = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.OccupancyStatus();
            }
            input.ReadMessage(OccupancyStatus);
            break;
          }
          case 242: {
            if (magnetContact_ == null) {
              MagnetContact = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.MagnetContact();
            }
            input.ReadMessage(MagnetContact);
            break;
          }
          case 248: {
            // Tag 248 is (31 << 3) | 0, the last plain varint field in the message.
            MaxDetectedRssi = input.ReadInt32();
            break;
          }
          case 258: {
            if (pushButton_ == null) {
              PushButton = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.PushButton();
            }
            input.ReadMessage(PushButton);
            break;
          }
          case 266: {
            if (indoorAirQuality_ == null) {
              IndoorAirQuality = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.IndoorAirQuality();
            }
            input.ReadMessage(IndoorAirQuality);
            break;
          }
          case 274: {
            if (tvoc_ == null) {
              Tvoc = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.TVOC();
            }
            input.ReadMessage(Tvoc);
            break;
          }
          // Tag 282 is (35 << 3) | 2, the highest field number handled here.
          case 282: {
            if (ambientNoise_ == null) {
              AmbientNoise = new global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.AmbientNoise();
            }
            input.ReadMessage(AmbientNoise);
            break;
          }
        }
      }
    }

    /// <summary>
    /// Shared parser for this type. Its factory gives each parse a fresh empty message, so separate
    /// parses never share state through it.
    /// </summary>
    private static readonly pb::MessageParser<IOTTelemetry> _parser = new pb::MessageParser<IOTTelemetry>(() => new IOTTelemetry());

    #region Nested types
    /// <summary>Container for nested types declared in the IOTTelemetry message type.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1201:Elements should appear in the correct order", Justification = "Generated code.")]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static partial class Types {

      #region Messages
      /// <summary>
      /// Sub-message holding one float, carried in the IndoorAirQuality field (field 33, tag 266)
      /// of the outer message. The debugger shows its JSON form from ToString.
      /// </summary>
      [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
      public sealed class IndoorAirQuality : pb::IMessage<IndoorAirQuality>
          , pb::IBufferMessage
      {
        /// <summary>
        /// Parser whose factory yields a new empty IndoorAirQuality for each parse.
        /// </summary>
        private static readonly pb::MessageParser<IndoorAirQuality> _parser = new pb::MessageParser<IndoorAirQuality>(() => new IndoorAirQuality());
        /// <summary>
        /// Holds tags met while parsing that this type does not define. It stays null until one
        /// appears, which is why every use checks for null.
        /// </summary>
        private pb::UnknownFieldSet _unknownFields;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1200:Using directives should be placed correctly", Justification = "Generated code.")]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pb::MessageParser<IndoorAirQuality> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1200:Using directives should be placed correctly", Justification = "Generated code.")]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pbr::MessageDescriptor Descriptor {
          // Index 0 into the outer descriptor's nested types. The index must match this type's
          // position among the message's nested declarations, or reflection would describe the
          // wrong type.
          get { return global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Descriptor.NestedTypes[0]; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1200:Using directives should be placed correctly", Justification = "Generated code.")]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
          get { return Descriptor; }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1200:Using directives should be placed correctly", Justification = "Generated code.")]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public IndoorAirQuality() {
        }

        /// <summary>
        /// Copy constructor used by Clone. The float is copied by value, and the unknown fields are
        /// cloned so the two messages do not share that set.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1200:Using directives should be placed correctly", Justification = "Generated code.")]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public IndoorAirQuality(IndoorAirQuality other) : this() {
          airQualityIndex_ = other.airQualityIndex_;
          _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1200:Using directives should be placed correctly", Justification = "Generated code.")]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public IndoorAirQuality Clone() {
          // Returns an independent copy, so changing the clone leaves this instance unchanged.
          return new IndoorAirQuality(this);
        }

        /// <summary>Field number for the "air_quality_index" field.</summary>
        public const int AirQualityIndexFieldNumber = 1;
        /// <summary>
        /// Field 1 is stored as a 32-bit float. A value of 0 means unset in proto3 and is neither
        /// written nor merged.
        /// </summary>
        private float airQualityIndex_;
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1200:Using directives should be placed correctly", Justification = "Generated code.")]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public float AirQualityIndex {
          get { return airQualityIndex_; }
          // Any float is accepted, including NaN and infinities, with no range check.
          set {
            airQualityIndex_ = value;
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1200:Using directives should be placed correctly", Justification = "Generated code.")]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other) {
          return Equals(other as IndoorAirQuality);
        }

        /// <summary>
        /// Equality is by value. The float is compared bit for bit, so two NaNs with identical bits
        /// are equal while 0.0 and -0.0 are not, and unknown fields must match too.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1200:Using directives should be placed correctly", Justification = "Generated code.")]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(IndoorAirQuality other) {
          // Null never equals a message. The same reference returns true without comparing fields.
          if (ReferenceEquals(other, null)) {
            return false;
          }
          if (ReferenceEquals(other, this)) {
            return true;
          }
          if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(AirQualityIndex, other.AirQualityIndex)) return false;
          // The static Equals(object, object) covers the case where one side never saw unknown
          // fields and holds null.
          return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1200:Using directives should be placed correctly", Justification = "Generated code.")]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode() {
          // Starts at 1 and XORs in each non-default part. A -0.0 index compares equal to 0F and
          // is left out. NaN is unequal to everything, including 0F, so it is always hashed.
          int hash = 1;
          if (AirQualityIndex != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(AirQualityIndex);
          if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
          }
          return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1200:Using directives should be placed correctly", Justification = "Generated code.")]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString() {
          // Renders the message as JSON text for logs and the debugger.
          return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1200:Using directives should be placed correctly", Justification = "Generated code.")]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output) {
          // Writes through the buffer path, which calls InternalWriteTo below.
          output.WriteRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1201:Elements should appear in the correct order", Justification = "Generated code.")]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
          // Skipped when the value equals 0F. Because -0.0 also equals 0F, it is not written and
          // reads back as +0.
          if (AirQualityIndex != 0F) {
            // Tag 13 is (1 << 3) | 5: field 1 with the fixed 32-bit wire type used for float.
            output.WriteRawTag(13);
            output.WriteFloat(AirQualityIndex);
          }
          if (_unknownFields != null) {
            // Unknown fields are written after the known field, mirroring their place in
            // CalculateSize.
            _unknownFields.WriteTo(ref output);
          }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1201:Elements should appear in the correct order", Justification = "Generated code.")]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize() {
          int size = 0;
          if (AirQualityIndex != 0F) {
            // A present float always costs 5 bytes, whatever its value: 1 for tag 13 and 4 for the
            // little-endian value.
            size += 1 + 4;
          }
          if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
          }
          return size;
        }

        /// <summary>
        /// Copies other's index only when it is non-zero, so merging an unset value never clears
        /// this one. For example, 42.5 merged with 0 stays 42.5. A null other is ignored.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1201:Elements should appear in the correct order", Justification = "Generated code.")]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(IndoorAirQuality other) {
          if (other == null) {
            return;
          }
          if (other.AirQualityIndex != 0F) {
            AirQualityIndex = other.AirQualityIndex;
          }
          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1201:Elements should appear in the correct order", Justification = "Generated code.")]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input) {
          // Delegates to the InternalMergeFrom loop below. Existing values stay unless the input
          // sets them.
          input.ReadRawMessage(this);
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1201:Elements should appear in the correct order", Justification = "Generated code.")]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
          uint tag;
          // Follows the outer message's loop: 0 marks the end of input, an end-group tag returns,
          // and unknown tags are kept.
          while ((tag = input.ReadTag()) != 0) {
            if (pb::WireFormat.IsEndGroupTag(tag)) {
              return;
            }
            switch(tag) {
              default:
                _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                break;
              // Tag 13 reads 4 bytes as a float, and if the tag repeats the last one wins. Field 1
              // sent with another wire type, such as varint tag 8, goes to the default branch
              // instead.
              case 13: {
                AirQualityIndex = input.ReadFloat();
                break;
              }
            }
          }
        }

      }

      [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
      public sealed partial class TVOC : pb::IMessage<TVOC>
          , pb::IBufferMessage
      {
        /// <summary>
        /// Unknown tags for this message, null until any are seen during parsing.
        /// </summary>
        private pb::UnknownFieldSet _unknownFields;

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1200:Using directives should be placed correctly", Justification = "Generated code.")]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pb::MessageParser<TVOC> Parser { get { return _parser; } }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.Diagnostics.CodeAnalysis.SuppressMessage("GeneratedCodeAnalysis", "SA1200:Using directives should be placed correctly", Justification = "Generated code.")]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pbr::MessageDescriptor Descriptor {
          // Index 1 in the outer descriptor's nested types, directly after IndoorAirQuality.
          get { return global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Descriptor.NestedTypes[1]; }
        }

        /// <summary>Field number for the "value_in_ppb" field.</summary>
        public const int ValueInPpbFieldNumber = 2;
        /// <summary>
        /// Backing value for field 2, a 32-bit integer that starts at 0.
        /// </summary>
        private int valueInPpb_;
      }

      #endregion

    }
    #endregion

  }
  #endregion

}

#endregion Designer generated code
