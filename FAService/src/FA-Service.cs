/*
 * Declares the WCF contract for administering a cache service: one service interface, the request
 * and result data contracts its operations exchange, and the enums they carry. Setter operations
 * take a request object in which an enum member left at 0, or a null value, means "keep the
 * current setting". Getters return nested results; for example, HgGetCacheInfoResult pairs one
 * GlobalCacheInfo with a list of per-disk DiskCacheInfo entries. Every operation declares
 * HgFaultException as its typed fault, which carries an HgFaultCode. Each type has its own
 * versioned namespace, and members go on the wire by name, so renaming a member or changing a
 * namespace breaks clients already built against version 1.0.
 */
namespace flashaccel {
    using System.Xml.Serialization;
    using System;
    using System.ServiceModel;
    using System.Runtime.Serialization;
    
    
    /// <summary>
    /// The members take the implicit values 0 to 3 in declaration order: CM_UNKNOWN 0, CM_PASSTHRU
    /// 1, CM_WRITEAROUND 2 and CM_WRITETHRU 3. The DataContractSerializer writes an enum by its
    /// EnumMember name, not its number. Inserting a member therefore changes the numbers used
    /// inside the process without changing the wire text. That can silently alter any stored or
    /// compared numeric value.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="CacheMode", Namespace="http://www.GaldaLor.com/HgService/CacheMode/v_1.0")]
    public enum CacheModeEnum {
        
        /// <summary>
        /// As value 0, this is what any CacheModeEnum field holds when a caller never sets it. That
        /// is why the request types below can treat 0 as "no change".
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CM_UNKNOWN,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CM_PASSTHRU,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CM_WRITEAROUND,
        
        /// <summary>
        /// NONE below carries no EnumMember attribute, so it is not part of the contract. Value 0
        /// is always written on the wire as CM_UNKNOWN, whichever of the two names the code used.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CM_WRITETHRU,

        /// <summary>
        /// The service's name for the unset value 0: leave the cache mode unchanged. Not a wire member.
        /// </summary>
        NONE = CM_UNKNOWN,
    }

    /// <summary>
    /// The implicit values run from SEV_UNKNOWN 0 through SEV_FATAL 1, SEV_FAILURE 2, SEV_ERROR 3
    /// and SEV_WARNING 4 to SEV_INFO 5 and SEV_DEBUG 6. Like the other enums, it is serialized by
    /// member name.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="EventLogLevel", Namespace="http://www.GaldaLor.com/HgService/EventLogLevel/v_1.0")]
    public enum EventLogLevelEnum {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SEV_UNKNOWN,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SEV_FATAL,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SEV_FAILURE,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SEV_ERROR,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        SEV_WARNING,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SEV_INFO,
        
        /// <summary>
        /// SEV_DEBUG is the last contract member. Per the rule stated on AdminStateEnum, a new
        /// level goes after it and before the NONE alias, so that the existing numbers stay fixed.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SEV_DEBUG,

        /// <summary>
        /// The service's name for the unset value 0: leave the level unchanged. Not a wire member.
        /// </summary>
        NONE = SEV_UNKNOWN,
    }

    /// <summary>
    /// Admin states (also used for performance metrics and checksums), by the same rule as the other
    /// enums: value 0 is unset, and new members go at the end only.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="AdminState", Namespace="http://www.GaldaLor.com/HgService/AdminState/v_1.0")]
    public enum AdminStateEnum {
        
        /// <summary>
        /// AS_UNKNOWN is 0 and doubles as the unset value, AS_DISABLED is 1 and AS_ENABLED is 2.
        /// The same enum also serves as an on/off switch in fields such as PerfState and
        /// ChecksumEnabled.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AS_UNKNOWN,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AS_DISABLED,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AS_ENABLED,

        /// <summary>
        /// The service's name for the unset value 0: leave the state unchanged. Not a wire member.
        /// </summary>
        NONE = AS_UNKNOWN,
    }

    /// <summary>
    /// Unlike the other enums, the values here are explicit and there is no member for 0. An
    /// ErrorCode that was never assigned holds 0, which matches no EnumMember and so cannot be
    /// serialized. Every fault that is raised therefore needs a code set from this list.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="HgFaultCode", Namespace="http://www.GaldaLor.com/HgService/HgFaultCode/v_1.0")]
    public enum HgFaultCode {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        FAULT_WMI_TIMEOUT = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FAULT_DEVICE_NOT_FOUND = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FAULT_INVALID_PARAMETER = 3,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        FAULT_INVALID_AUTHORIZATION = 4,
        
        /// <summary>
        /// 255 sits apart from the numbered codes 1 to 4, so new specific codes can take 5 and up
        /// without colliding with it.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FAULT_UNKNOWN = 255,
    }

    /// <summary>
    /// ConfigurationName is the name that service and endpoint elements in the application config
    /// must use to bind to this contract. ProtectionLevel EncryptAndSign makes WCF require a
    /// binding that signs and encrypts messages. With a binding that cannot do so, the host or
    /// channel fails to open rather than sending in the clear.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Name="HgService", Namespace="http://www.GaldaLor.com/HgService/v_1.0", ConfigurationName="IHgServiceV_1_0", ProtectionLevel=System.Net.Security.ProtectionLevel.EncryptAndSign)]
    public interface IHgService
    {
        /// <summary>
        /// The void operations are not marked IsOneWay, so each is still request-reply. The caller
        /// waits for completion and receives any HgFaultException fault. Each FaultContract names
        /// the detail "HgFault" in its own namespace, so a client catches it as FaultException of
        /// HgFaultException.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://www.GaldaLor.com/HgService/HgSetDeviceState/v_1.0")]
        [System.ServiceModel.FaultContractAttribute(typeof(flashaccel.HgFaultException), Action="urn:#HgSetDeviceState", Name="HgFault", Namespace="http://www.GaldaLor.com/HgService/HgFault/v_1.0")]
        void HgSetDeviceState(flashaccel.HgSetDeviceStateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.GaldaLor.com/HgService/HgSetCacheState/v_1.0")]
        [System.ServiceModel.FaultContractAttribute(typeof(flashaccel.HgFaultException), Action="urn:#HgSetCacheState", Name="HgFault", Namespace="http://www.GaldaLor.com/HgService/HgFault/v_1.0")]
        void HgSetCacheState(flashaccel.HgSetCacheStateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.GaldaLor.com/HgService/HgSetCacheIdentifier/v_1.0")]
        [System.ServiceModel.FaultContractAttribute(typeof(flashaccel.HgFaultException), Action="urn:#HgSetCacheIdentifier", Name="HgFault", Namespace="http://www.GaldaLor.com/HgService/HgFault/v_1.0")]
        void HgSetCacheIdentifier(flashaccel.HgSetCacheIdentifierRequest request);

        /// <summary>
        /// Resets the cache for the devices whose NaaIds are listed in the request.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://www.GaldaLor.com/HgService/HgResetDeviceCache/v_1.0")]
        [System.ServiceModel.FaultContractAttribute(typeof(flashaccel.HgFaultException), Action="urn:#HgResetDeviceCache", Name="HgFault", Namespace="http://www.GaldaLor.com/HgService/HgFault/v_1.0")]
        void HgResetDeviceCache(flashaccel.HgResetDeviceCacheRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.GaldaLor.com/HgService/HgClearPerfMetrics/v_1.0")]
        [System.ServiceModel.FaultContractAttribute(typeof(flashaccel.HgFaultException), Action="urn:#HgClearPerfMetrics", Name="HgFault", Namespace="http://www.GaldaLor.com/HgService/HgFault/v_1.0")]
        void HgClearPerfMetrics(flashaccel.HgClearPerfMetricsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.GaldaLor.com/HgService/HgSetCacheOptions/v_1.0")]
        [System.ServiceModel.FaultContractAttribute(typeof(flashaccel.HgFaultException), Action="urn:#HgSetCacheOptions", Name="HgFault", Namespace="http://www.GaldaLor.com/HgService/HgFault/v_1.0")]
        void HgSetCacheOptions(flashaccel.HgSetCacheOptionsRequest request);
        
        /// <summary>
        /// Takes format parameters and returns nothing. Progress is read separately through
        /// HgGetCacheFormatProgress, and the operation below can stop a running format.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://www.GaldaLor.com/HgService/HgStartCacheFormat/v_1.0")]
        [System.ServiceModel.FaultContractAttribute(typeof(flashaccel.HgFaultException), Action="urn:#HgStartCacheFormat", Name="HgFault", Namespace="http://www.GaldaLor.com/HgService/HgFault/v_1.0")]
        void HgStartCacheFormat(flashaccel.HgStartCacheFormatRequest request);

        /// <summary>
        /// Takes no request body: no device or format identifier is passed to pick what to stop.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://www.GaldaLor.com/HgService/HgStopCacheFormat/v_1.0")]
        [System.ServiceModel.FaultContractAttribute(typeof(flashaccel.HgFaultException), Action="urn:#HgStopCacheFormat", Name="HgFault", Namespace="http://www.GaldaLor.com/HgService/HgFault/v_1.0")]
        void HgStopCacheFormat();
        
        /// <summary>
        /// Unlike the void operations, this one and the other two getters set an explicit
        /// ReplyAction for their result message.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://www.GaldaLor.com/HgService/HgGetCacheFormatProgress/v_1.0", ReplyAction="http://www.GaldaLor.com/HgService/v_1.0/HgGetCacheFormatProgressResult")]
        [System.ServiceModel.FaultContractAttribute(typeof(flashaccel.HgFaultException), Action="urn:#HgGetCacheFormatProgress", Name="HgFault", Namespace="http://www.GaldaLor.com/HgService/HgFault/v_1.0")]
        flashaccel.HgGetCacheFormatProgressResult HgGetCacheFormatProgress();
        
        /// <summary>
        /// The request's NaaIds choose which disks appear in DiskCacheInfoList of the result. The
        /// GlobalCacheInfo part is not tied to any one device.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://www.GaldaLor.com/HgService/HgGetCacheInfo/v_1.0", ReplyAction="http://www.GaldaLor.com/HgService/v_1.0/HgGetCacheInfoResult")]
        [System.ServiceModel.FaultContractAttribute(typeof(flashaccel.HgFaultException), Action="urn:#HgGetCacheInfo", Name="HgFault", Namespace="http://www.GaldaLor.com/HgService/HgFault/v_1.0")]
        flashaccel.HgGetCacheInfoResult HgGetCacheInfo(flashaccel.HgGetCacheInfoRequest request);
        
        /// <summary>
        /// Takes no arguments and returns the current options wrapped in HgGetCacheOptionsResult.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://www.GaldaLor.com/HgService/HgGetCacheOptions/v_1.0", ReplyAction="http://www.GaldaLor.com/HgService/v_1.0/HgGetCacheOptionsResult")]
        [System.ServiceModel.FaultContractAttribute(typeof(flashaccel.HgFaultException), Action="urn:#HgGetCacheOptions", Name="HgFault", Namespace="http://www.GaldaLor.com/HgService/HgFault/v_1.0")]
        flashaccel.HgGetCacheOptionsResult HgGetCacheOptions();
    }

    /// <summary>
    /// Unlike the other enums, this one has no NONE alias: it appears only in results and is never
    /// used as a "no change" input. Values run from OP_UNKNOWN 0 through OP_DISABLED 1, OP_NORMAL
    /// 2, OP_PENDING 3 and OP_DEGRADED 4 to OP_FAILED 5.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="OperationalState", Namespace="http://www.GaldaLor.com/HgService/OperationalState/v_1.0")]
    public enum OperationalStateEnum {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OP_UNKNOWN,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OP_DISABLED,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OP_NORMAL,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OP_PENDING,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OP_DEGRADED,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OP_FAILED,
    }

    /// <summary>
    /// The fault every operation ends in on an error: the message and the code HgHandleException chose.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="HgFaultException", Namespace="http://www.GaldaLor.com/HgService/HgFaultException/v_1.0")]
    public partial class HgFaultException {
        
        /// <summary>
        /// None of the DataMember attributes in this file set Name, Order or IsRequired. Each field
        /// goes on the wire under its own name, in alphabetical order within its type. A field
        /// missing from an incoming message keeps its default, null or 0, without error.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ErrorMsg;
        
        /// <summary>
        /// Must hold one of the declared codes, since 0 has no member.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.HgFaultCode ErrorCode;
    }

    /// <summary>
    /// One device to change, by NaaId; a member left at 0 (NONE) keeps its setting.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="HgDeviceStateInfo", Namespace="http://www.GaldaLor.com/HgService/HgDeviceStateInfo/v_1.0")]
    public partial class HgDeviceStateInfo {
        
        /// <summary>
        /// Selects the device the other three members apply to. PerfState and CacheState are
        /// independent on/off switches, while CacheMode picks a mode.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NaaId;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.AdminStateEnum PerfState;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.AdminStateEnum CacheState;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.CacheModeEnum CacheMode;
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="HgSetDeviceStateRequest", Namespace="http://www.GaldaLor.com/HgService/HgSetDeviceStateRequest/v_1.0")]
    public partial class HgSetDeviceStateRequest {
        
        /// <summary>
        /// Holds one entry per device, so a single call can change several devices with different
        /// settings. If the element is absent from the message, the list stays null rather than
        /// empty.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<flashaccel.HgDeviceStateInfo> DeviceStateRequest;
    }

    /// <summary>
    /// A member left at 0 (NONE) keeps its setting.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="HgSetCacheStateRequest", Namespace="http://www.GaldaLor.com/HgService/HgSetCacheStateRequest/v_1.0")]
    public partial class HgSetCacheStateRequest {
        
        /// <summary>
        /// The same three settings as HgDeviceStateInfo, but with no NaaId. They are applied at
        /// cache level instead of to named devices.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.AdminStateEnum PerfState;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.AdminStateEnum CacheState;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.CacheModeEnum CacheMode;
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="HgSetCacheIdentifierRequest", Namespace="http://www.GaldaLor.com/HgService/HgSetCacheIdentifierRequest/v_1.0")]
    public partial class HgSetCacheIdentifierRequest {
        
        /// <summary>
        /// A plain string; the contract places no limit on its length or form.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CacheIdentifier;
    }

    /// <summary>
    /// No NaaIds means every device.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="HgResetDeviceCacheRequest", Namespace="http://www.GaldaLor.com/HgService/HgResetDeviceCacheRequest/v_1.0")]
    public partial class HgResetDeviceCacheRequest {
        
        /// <summary>
        /// An absent NaaIds element deserializes to null. The service has to handle both a null and
        /// an empty list.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<string> NaaIds;
    }

    /// <summary>
    /// No NaaIds means every device.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="HgClearPerfMetricsRequest", Namespace="http://www.GaldaLor.com/HgService/HgClearPerfMetricsRequest/v_1.0")]
    public partial class HgClearPerfMetricsRequest {
        
        /// <summary>
        /// Same shape and null/empty handling as HgResetDeviceCacheRequest, but used by
        /// HgClearPerfMetrics.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<string> NaaIds;
    }

    /// <summary>
    /// No NaaIds means every device.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="HgGetCacheInfoRequest", Namespace="http://www.GaldaLor.com/HgService/HgGetCacheInfoRequest/v_1.0")]
    public partial class HgGetCacheInfoRequest {
        
        /// <summary>
        /// Same NaaIds handling as the two requests above; the ids chosen decide which
        /// DiskCacheInfo entries come back.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<string> NaaIds;
    }

    /// <summary>
    /// The Format-FACache parameters; a 0 keeps the current value.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="HgStartCacheFormatRequest", Namespace="http://www.GaldaLor.com/HgService/HgStartCacheFormatRequest/v_1.0")]
    public partial class HgStartCacheFormatRequest {
        
        /// <summary>
        /// ReplacementPolicy is a ulong while the three size fields are uint. FormatInfo repeats
        /// the same four types, so values read from HgGetCacheInfo can be sent back unchanged.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong ReplacementPolicy;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint BlockSize;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint BlocksPerChunk;
        
        /// <summary>
        /// As a uint, the limit can go up to about 4.29 billion GB.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint SizeLimitGb;
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="HgGetCacheFormatProgressResult", Namespace="http://www.GaldaLor.com/HgService/HgGetCacheFormatProgressResult/v_1.0")]
    public partial class HgGetCacheFormatProgressResult {
        
        /// <summary>
        /// CacheOperStateMessage is free text to go with this state.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.OperationalStateEnum CacheOperationalState;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CacheOperStateMessage;
        
        /// <summary>
        /// Progress is CacheFormattedChunks out of CacheChunks. For example, 250 of 1000 chunks
        /// formatted means 25%. A client computing a percentage must not divide when CacheChunks is
        /// 0.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong CacheChunks;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong CacheFormattedChunks;
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="HgGetCacheInfoResult", Namespace="http://www.GaldaLor.com/HgService/HgGetCacheInfoResult/v_1.0")]
    public partial class HgGetCacheInfoResult {
        
        /// <summary>
        /// GlobalCacheInfo describes the cache as a whole, while DiskCacheInfoList holds one entry
        /// per reported disk. The list may be null when the message leaves it out.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.GlobalCacheInfo GlobalCacheInfo;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<flashaccel.DiskCacheInfo> DiskCacheInfoList;
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="GlobalCacheInfo", Namespace="http://www.GaldaLor.com/HgService/GlobalCacheInfo/v_1.0")]
    public partial class GlobalCacheInfo {
        
        /// <summary>
        /// Identifier is the value that HgSetCacheIdentifier sets.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string BuildVersion;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Identifier;
        
        /// <summary>
        /// AdminState is the configured switch, and OperationalState, with OpStateMsg, is the state
        /// actually reported. The two can differ, for example enabled yet degraded.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.AdminStateEnum AdminState;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.OperationalStateEnum OperationalState;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OpStateMsg;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.CacheModeEnum CacheMode;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.AdminStateEnum PerfState;
        
        /// <summary>
        /// The cache size in bytes is Sectors times SectorSize. For example, 1,000,000 sectors of
        /// 512 bytes is 512,000,000 bytes. Multiply in ulong, since SectorSize is a uint.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong Sectors;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint SectorSize;
        
        /// <summary>
        /// Holds the parameters and progress of the current cache format; Metrics holds cache-wide
        /// counters.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.FormatInfo FormatInfo;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.CacheMetrics Metrics;
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="FormatInfo", Namespace="http://www.GaldaLor.com/HgService/FormatInfo/v_1.0")]
    public partial class FormatInfo {
        
        /// <summary>
        /// The first three fields use the same types as HgStartCacheFormatRequest. Chunks and
        /// FormattedChunks give the same progress ratio as the format-progress result.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong ReplacementPolicy;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint BlockSize;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint BlocksPerChunk;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong Chunks;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong FormattedChunks;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong UsableBlocks;
        
        /// <summary>
        /// MaxDevices is a uint, unlike the ulong counts around it.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint MaxDevices;
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="CacheMetrics", Namespace="http://www.GaldaLor.com/HgService/CacheMetrics/v_1.0")]
    public partial class CacheMetrics {
        
        /// <summary>
        /// Latencies are uint while counts are ulong. Each group of latencies comes as an average,
        /// minimum and maximum triple, next to the count of the operation it measures.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint HitLatencyAvg;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint HitLatencyMin;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint HitLatencyMax;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong ChunkReadCount;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong ChunkOverwriteCount;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong ChunkSkipCount;
        
        /// <summary>
        /// Full and partial flushes are tracked separately, each with its own latency triple, count
        /// and failure counter further down.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint FullFlushLatencyAvg;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint FullFlushLatencyMin;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint FullFlushLatencyMax;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong FullFlushCount;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint PartialFlushLatencyAvg;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint PartialFlushLatencyMin;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint PartialFlushLatencyMax;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong PartialFlushCount;
        
        /// <summary>
        /// These three failure counters pair with ChunkReadCount, FullFlushCount and
        /// PartialFlushCount above.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong FailedCacheReadOps;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong FailedFullFlushes;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong FailedPartialFlushes;
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="DiskCacheInfo", Namespace="http://www.GaldaLor.com/HgService/DiskCacheInfo/v_1.0")]
    public partial class DiskCacheInfo {
        
        /// <summary>
        /// NaaId is the id that the request types use to select this disk. DriveLetters is a single
        /// string rather than a list.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DiskID;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string NaaId;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DriveLetters;
        
        /// <summary>
        /// Same admin versus operational split as GlobalCacheInfo, but for this one disk.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.AdminStateEnum AdminState;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.OperationalStateEnum OperationalState;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OpStateMsg;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.CacheModeEnum CacheMode;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.AdminStateEnum PerfState;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.DeviceMetrics Metrics;
    }

    /// <summary>
    /// Hits and Misses count blocks; HitOps and MissOps count operations.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="DeviceMetrics", Namespace="http://www.GaldaLor.com/HgService/DeviceMetrics/v_1.0")]
    public partial class DeviceMetrics {
        
        /// <summary>
        /// Reads and writes each carry the same set of fields: op counts with skipped, unaligned
        /// and out-of-bound subsets, latency per op and per block, block and byte totals, and four
        /// size-bucket counts.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong ReadOps;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong SkippedReadOps;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong UnalignedReadOps;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong OutOfBoundReadOps;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint ReadLatencyPerOp;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong ReadBlocks;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint ReadLatencyPerBlock;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong ReadBytes;
        
        /// <summary>
        /// The Small to XLarge counts are uint, unlike the ulong op totals beside them.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint ReadSmallCount;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint ReadMediumCount;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint ReadLargeCount;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint ReadXLargeCount;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong WriteOps;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong SkippedWriteOps;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong UnalignedWriteOps;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong OutOfBoundWriteOps;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint WriteLatencyPerOp;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong WriteBlocks;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint WriteLatencyPerBlock;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong WriteBytes;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint WriteSmallCount;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint WriteMediumCount;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint WriteLargeCount;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint WriteXLargeCount;
        
        /// <summary>
        /// A block hit ratio is Hits divided by Hits plus Misses. For example, 300 hits and 100
        /// misses gives 75%. HitOps and MissOps give the same ratio per operation.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong Hits;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong HitOps;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong Misses;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong MissOps;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong DiskReadsReplaced;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong Insertions;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong Invalidates;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint AvgHitLatency;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public uint AvgMissLatency;
        
        /// <summary>
        /// Population is a current amount rather than a running total like the counters around it.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong Population;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong ChecksumFailures;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong FailedReadOps;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ulong FailedWriteOps;
    }

    /// <summary>
    /// A member left at 0 (NONE), or a null interval, keeps its setting.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="HgCacheOptions", Namespace="http://www.GaldaLor.com/HgService/HgCacheOptions/v_1.0")]
    public partial class HgCacheOptions {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.AdminStateEnum DefaultDeviceState;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.CacheModeEnum DefaultDeviceCacheMode;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.EventLogLevelEnum EventLogLevel;
        
        /// <summary>
        /// The only nullable member. null means "keep the setting", which leaves 0 free to be sent
        /// as a real interval value.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<uint> MetricsResetInterval;
        
        /// <summary>
        /// ChecksumEnabled reuses AdminStateEnum as an on/off switch, so AS_UNKNOWN (0) here means
        /// "no change".
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.AdminStateEnum ChecksumEnabled;
    }

    [System.Runtime.Serialization.DataContractAttribute(Name="HgGetCacheOptionsResult", Namespace="http://www.GaldaLor.com/HgService/HgGetCacheOptionsResult/v_1.0")]
    public partial class HgGetCacheOptionsResult {
        
        /// <summary>
        /// The same HgCacheOptions type carries the current settings back to the caller.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public flashaccel.HgCacheOptions CacheOptions;
    }
}
