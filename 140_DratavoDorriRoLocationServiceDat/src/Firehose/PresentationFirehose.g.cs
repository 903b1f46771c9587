#pragma warning disable CS1591, CS0612, CS3021, IDE1006
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose {

  #region Messages
  public sealed partial class IOTTelemetry : pb::IMessage<IOTTelemetry>
      , pb::IBufferMessage
  {
    #region Nested types
    public static partial class Types {
      public sealed partial class TVOC : pb::IMessage<TVOC>
          , pb::IBufferMessage
      {
        private static readonly pb::MessageParser<TVOC> _parser = new pb::MessageParser<TVOC>(() => new TVOC());

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
          get { return Descriptor; }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public TVOC() {
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public TVOC(TVOC other) : this() {
          valueInPpb_ = other.valueInPpb_;
          _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public TVOC Clone() {
          return new TVOC(this);
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public int ValueInPpb {
          get { return valueInPpb_; }
          set {
            valueInPpb_ = value;
          }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override bool Equals(object other) {
          return Equals(other as TVOC);
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool Equals(TVOC other) {
          if (ReferenceEquals(other, null)) {
            return false;
          }
          if (ReferenceEquals(other, this)) {
            return true;
          }
          if (ValueInPpb != other.ValueInPpb) return false;
          return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override int GetHashCode() {
          int hash = 1;
          if (ValueInPpb != 0) hash ^= ValueInPpb.GetHashCode();
          if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
          }
          return hash;
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override string ToString() {
          return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void WriteTo(pb::CodedOutputStream output) {
          output.WriteRawMessage(this);
        }
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
          if (ValueInPpb != 0) {
            output.WriteRawTag(16);
            output.WriteInt32(ValueInPpb);
          }
          if (_unknownFields != null) {
            _unknownFields.WriteTo(ref output);
          }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public int CalculateSize() {
          int size = 0;
          if (ValueInPpb != 0) {
            size += 1 + pb::CodedOutputStream.ComputeInt32Size(ValueInPpb);
          }
          if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
          }
          return size;
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void MergeFrom(TVOC other) {
          if (other == null) {
            return;
          }
          if (other.ValueInPpb != 0) {
            ValueInPpb = other.ValueInPpb;
          }
          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void MergeFrom(pb::CodedInputStream input) {
          input.ReadRawMessage(this);
        }
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
          uint tag;
          while ((tag = input.ReadTag()) != 0) {
          if ((tag & 7) == 4) {
            // Abort on any end group tag.
            return;
          }
          switch(tag) {
              default:
                _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                break;
              case 16: {
                ValueInPpb = input.ReadInt32();
                break;
              }
            }
          }
        }
      }

      [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
      public sealed class PushButton : pb::IMessage<PushButton>
          , pb::IBufferMessage
      {
        private static readonly pb::MessageParser<PushButton> _parser = new pb::MessageParser<PushButton>(() => new PushButton());

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
          get { return Descriptor; }
        }

        private pb::UnknownFieldSet _unknownFields;

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static pb::MessageParser<PushButton> Parser { get { return _parser; } }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static pbr::MessageDescriptor Descriptor {
          get { return global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Descriptor.NestedTypes[2]; }
        }

        private global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.PushButtonAction action_ = global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.PushButtonAction.PbaPress;
        /// <summary>Field number for the "action" field.</summary>
        public const int ActionFieldNumber = 1;

        private static readonly pb::FieldCodec<string> _repeated_actionButtonLabels_codec
            = pb::FieldCodec.ForString(18);
        private readonly pbc::RepeatedField<string> actionButtonLabels_ = new pbc::RepeatedField<string>();
        /// <summary>Field number for the "actionButtonLabels" field.</summary>
        public const int ActionButtonLabelsFieldNumber = 2;

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public PushButton() {
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public PushButton(PushButton other) : this() {
          action_ = other.action_;
          actionButtonLabels_ = other.actionButtonLabels_.Clone();
          _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public PushButton Clone() {
          return new PushButton(this);
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.PushButtonAction Action {
          get { return action_; }
          set {
            action_ = value;
          }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public pbc::RepeatedField<string> ActionButtonLabels {
          get { return actionButtonLabels_; }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override bool Equals(object other) {
          return Equals(other as PushButton);
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool Equals(PushButton other) {
          if (ReferenceEquals(other, null)) {
            return false;
          }
          if (ReferenceEquals(other, this)) {
            return true;
          }
          if (Action != other.Action) return false;
          if(!actionButtonLabels_.Equals(other.actionButtonLabels_)) return false;
          return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override int GetHashCode() {
          int hash = 1;
          if (Action != global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.PushButtonAction.PbaPress) hash ^= Action.GetHashCode();
          hash ^= actionButtonLabels_.GetHashCode();
          if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
          }
          return hash;
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override string ToString() {
          return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void WriteTo(pb::CodedOutputStream output) {
          output.WriteRawMessage(this);
        }
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
          if (Action != global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.PushButtonAction.PbaPress) {
            output.WriteRawTag(8);
            output.WriteEnum((int) Action);
          }
          actionButtonLabels_.WriteTo(ref output, _repeated_actionButtonLabels_codec);
          if (_unknownFields != null) {
            _unknownFields.WriteTo(ref output);
          }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public int CalculateSize() {
          int size = 0;
          if (Action != global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.PushButtonAction.PbaPress) {
            size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Action);
          }
          size += actionButtonLabels_.CalculateSize(_repeated_actionButtonLabels_codec);
          if (_unknownFields != null) {
            size += _unknownFields.CalculateSize();
          }
          return size;
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void MergeFrom(PushButton other) {
          if (other == null) {
            return;
          }
          if (other.Action != global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.PushButtonAction.PbaPress) {
            Action = other.Action;
          }
          actionButtonLabels_.Add(other.actionButtonLabels_);
          _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void MergeFrom(pb::CodedInputStream input) {
          input.ReadRawMessage(this);
        }
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
          uint tag;
          while ((tag = input.ReadTag()) != 0) {
          if ((tag & 7) == 4) {
            // Abort on any end group tag.
            return;
          }
          switch(tag) {
              default:
                _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                break;
              case 8: {
                Action = (global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Types.PushButtonAction) input.ReadEnum();
                break;
              }
              case 18: {
                actionButtonLabels_.AddEntriesFrom(ref input, _repeated_actionButtonLabels_codec);
                break;
              }
            }
          }
        }

      }

      [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
      public sealed partial class TPData : pb::IMessage<TPData>
          , pb::IBufferMessage
      {
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        pbr::MessageDescriptor pb::IMessage.Descriptor {
          get { return Descriptor; }
        }

        private pb::UnknownFieldSet _unknownFields;

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static pb::MessageParser<TPData> Parser { get { return _parser; } }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public static pbr::MessageDescriptor Descriptor {
          get { return global::Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose.IOTTelemetry.Descriptor.NestedTypes[3]; }
        }

        /// <summary>Field number for the "presence" field.</summary>
        public const int PresenceFieldNumber = 1;
        private bool presence_;

        /// <summary>Field number for the "peopleCount" field.</summary>
        public const int PeopleCountFieldNumber = 2;
        private long peopleCount_;

        /// <summary>Field number for the "standbyState" field.</summary>
        public const int StandbyStateFieldNumber = 3;
        private int standbyState_;

        /// <summary>Field number for the "ambientNoise" field.</summary>
        public const int AmbientNoiseFieldNumber = 4;
        private int ambientNoise_;

        /// <summary>Field number for the "drynessScore" field.</summary>
        public const int DrynessScoreFieldNumber = 5;
        private int drynessScore_;

        /// <summary>Field number for the "activeCalls" field.</summary>
        public const int ActiveCallsFieldNumber = 6;
        private int activeCalls_;

        /// <summary>Field number for the "presentationState" field.</summary>
        public const int PresentationStateFieldNumber = 7;
        private int presentationState_;

        /// <summary>Field number for the "timeStamp" field.</summary>
        public const int TimeStampFieldNumber = 8;
        private long timeStamp_;

        /// <summary>Field number for the "airQualityIndex" field.</summary>
        public const int AirQualityIndexFieldNumber = 9;
        private float airQualityIndex_;

        /// <summary>Field number for the "temperatureInCelsius" field.</summary>
        public const int TemperatureInCelsiusFieldNumber = 10;
        private float temperatureInCelsius_;

        /// <summary>Field number for the "humidityInPercentage" field.</summary>
        public const int HumidityInPercentageFieldNumber = 11;
        private int humidityInPercentage_;

        /// <summary>Field number for the "soundLevel" field.</summary>
        public const int SoundLevelFieldNumber = 12;
        private int soundLevel_;

        /// <summary>Field number for the "ambientLight" field.</summary>
        public const int AmbientLightFieldNumber = 13;
        private string ambientLight_ = "";

        /// <summary>Field number for the "reverberationTime" field.</summary>
        public const int ReverberationTimeFieldNumber = 14;
        private int reverberationTime_;

        /// <summary>Field number for the "closeProximity" field.</summary>
        public const int CloseProximityFieldNumber = 15;
        private bool closeProximity_;

        /// <summary>Field number for the "airQualityStatus" field.</summary>
        public const int AirQualityStatusFieldNumber = 16;
        private string airQualityStatus_ = "";

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public TPData() {
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public TPData(TPData other) : this() {
          presence_ = other.presence_;
          peopleCount_ = other.peopleCount_;
          standbyState_ = other.standbyState_;
          ambientNoise_ = other.ambientNoise_;
          drynessScore_ = other.drynessScore_;
          activeCalls_ = other.activeCalls_;
          presentationState_ = other.presentationState_;
          timeStamp_ = other.timeStamp_;
          airQualityIndex_ = other.airQualityIndex_;
          temperatureInCelsius_ = other.temperatureInCelsius_;
          humidityInPercentage_ = other.humidityInPercentage_;
          soundLevel_ = other.soundLevel_;
          ambientLight_ = other.ambientLight_;
          reverberationTime_ = other.reverberationTime_;
          closeProximity_ = other.closeProximity_;
          airQualityStatus_ = other.airQualityStatus_;
          _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public TPData Clone() {
          return new TPData(this);
        }

        /// <summary>
        ///  Tells if someone is present in the room
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool Presence {
          get { return presence_; }
          set {
            presence_ = value;
          }
        }

        /// <summary>
        ///  Tells the number of people who are present in the room/tracking area
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public long PeopleCount {
          get { return peopleCount_; }
          set {
            peopleCount_ = value;
          }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public int StandbyState {
          get { return standbyState_; }
          set {
            standbyState_ = value;
          }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public int AmbientNoise {
          get { return ambientNoise_; }
          set {
            ambientNoise_ = value;
          }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public int DrynessScore {
          get { return drynessScore_; }
          set {
            drynessScore_ = value;
          }
        }

        /// <summary>
        ///  Number of active calls
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public int ActiveCalls {
          get { return activeCalls_; }
          set {
            activeCalls_ = value;
          }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public int PresentationState {
          get { return presentationState_; }
          set {
            presentationState_ = value;
          }
        }

        /// <summary>
        ///  Time stamp value
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public long TimeStamp {
          get { return timeStamp_; }
          set {
            timeStamp_ = value;
          }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public float AirQualityIndex {
          get { return airQualityIndex_; }
          set {
            airQualityIndex_ = value;
          }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public float TemperatureInCelsius {
          get { return temperatureInCelsius_; }
          set {
            temperatureInCelsius_ = value;
          }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public int HumidityInPercentage {
          get { return humidityInPercentage_; }
          set {
            humidityInPercentage_ = value;
          }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public int SoundLevel {
          get { return soundLevel_; }
          set {
            soundLevel_ = value;
          }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public string AmbientLight {
          get { return ambientLight_; }
          set {
            ambientLight_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
          }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public int ReverberationTime {
          get { return reverberationTime_; }
          set {
            reverberationTime_ = value;
          }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool CloseProximity {
          get { return closeProximity_; }
          set {
            closeProximity_ = value;
          }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public string AirQualityStatus {
          get { return airQualityStatus_; }
          set {
            airQualityStatus_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
          }
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override bool Equals(object other) {
          return Equals(other as TPData);
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public bool Equals(TPData other) {
          if (ReferenceEquals(other, null)) {
            return false;
          }
          if (ReferenceEquals(other, this)) {
            return true;
          }
          if (Presence != other.Presence) return false;
          if (PeopleCount != other.PeopleCount) return false;
          if (StandbyState != other.StandbyState) return false;
          if (AmbientNoise != other.AmbientNoise) return false;
          if (DrynessScore != other.DrynessScore) return false;
          if (ActiveCalls != other.ActiveCalls) return false;
          if (PresentationState != other.PresentationState) return false;
          if (TimeStamp != other.TimeStamp) return false;
          if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(AirQualityIndex, other.AirQualityIndex)) return false;
          if (!pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.Equals(TemperatureInCelsius, other.TemperatureInCelsius)) return false;
          if (HumidityInPercentage != other.HumidityInPercentage) return false;
          if (SoundLevel != other.SoundLevel) return false;
          if (AmbientLight != other.AmbientLight) return false;
          if (ReverberationTime != other.ReverberationTime) return false;
          if (CloseProximity != other.CloseProximity) return false;
          if (AirQualityStatus != other.AirQualityStatus) return false;
          return Equals(_unknownFields, other._unknownFields);
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override int GetHashCode() {
          int hash = 1;
          if (Presence != false) hash ^= Presence.GetHashCode();
          if (PeopleCount != 0L) hash ^= PeopleCount.GetHashCode();
          if (StandbyState != 0) hash ^= StandbyState.GetHashCode();
          if (AmbientNoise != 0) hash ^= AmbientNoise.GetHashCode();
          if (DrynessScore != 0) hash ^= DrynessScore.GetHashCode();
          if (ActiveCalls != 0) hash ^= ActiveCalls.GetHashCode();
          if (PresentationState != 0) hash ^= PresentationState.GetHashCode();
          if (TimeStamp != 0L) hash ^= TimeStamp.GetHashCode();
          if (AirQualityIndex != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(AirQualityIndex);
          if (TemperatureInCelsius != 0F) hash ^= pbc::ProtobufEqualityComparers.BitwiseSingleEqualityComparer.GetHashCode(TemperatureInCelsius);
          if (HumidityInPercentage != 0) hash ^= HumidityInPercentage.GetHashCode();
          if (SoundLevel != 0) hash ^= SoundLevel.GetHashCode();
          if (AmbientLight.Length != 0) hash ^= AmbientLight.GetHashCode();
          if (ReverberationTime != 0) hash ^= ReverberationTime.GetHashCode();
          if (CloseProximity != false) hash ^= CloseProximity.GetHashCode();
          if (AirQualityStatus.Length != 0) hash ^= AirQualityStatus.GetHashCode();
          if (_unknownFields != null) {
            hash ^= _unknownFields.GetHashCode();
          }
          return hash;
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public override string ToString() {
          return pb::JsonFormatter.ToDiagnosticString(this);
        }

        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        public void WriteTo(pb::CodedOutputStream output) {
          output.WriteRawMessage(this);
        }
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
          if (Presence != false) {
            output.WriteRawTag(8);
            output.WriteBool(Presence);
          }
          if (PeopleCount != 0L) {
            output.WriteRawTag(16);
            output.WriteInt64(PeopleCount);
          }
          if (StandbyState != 0) {
            output.WriteRawTag(24);
            output.WriteInt32(StandbyState);
          }
          if (AmbientNoise != 0) {
            output.WriteRawTag(32);
            output.WriteInt32(AmbientNoise);
          }
          if (DrynessScore != 0) {
            output.WriteRawTag(40);
            output.WriteInt32(DrynessScore);
          }
          if (ActiveCalls != 0) {
            output.WriteRawTag(48);
            output.WriteInt32(ActiveCalls);
          }
          if (PresentationState != 0) {
            output.WriteRawTag(56);
            output.WriteInt32(PresentationState);
          }
          if (TimeStamp != 0L) {
            output.WriteRawTag(64);
            output.WriteInt64(TimeStamp);
          }
          if (AirQualityIndex != 0F) {
            output.WriteRawTag(77);
            output.WriteFloat(AirQualityIndex);
          }
          if (TemperatureInCelsius != 0F) {
            output.WriteRawTag(85);
            output.WriteFloat(TemperatureInCelsius);
          }
          if (HumidityInPercentage != 0) {
            output.WriteRawTag(88);
            output.WriteInt32(HumidityInPercentage);
          }
          if (SoundLevel != 0) {
            output.WriteRawTag(96);
            output.WriteInt32(SoundLevel);
          }
          if (AmbientLight.Length != 0) {
            output.WriteRawTag(106);
            output.WriteString(AmbientLight);
          }
          if (ReverberationTime != 0) {
            output.WriteRawTag(112);
            output.WriteInt32(ReverberationTime);
          }
          if (CloseProximity != false) {
            output.WriteRawTag(120);
            output.WriteBool(CloseProximity);
          }
          if (AirQualityStatus.Length != 0) {
            output.WriteRawTag(130, 1);
            output.WriteString(AirQualityStatus);
          }
          if (_unknownFields != null) {
            _unknownFields.WriteTo(ref output);
          }
        }
      }
    }
    #endregion

  }
  #endregion

}

#endregion Designer generated code
