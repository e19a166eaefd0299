namespace flashaccel {
    using System.Xml.Serialization;
    using System;
    using System.ServiceModel;
    using System.Runtime.Serialization;
    
    
    /// <summary>
    /// Wire contract for cache modes. Members carry implicit values 0-3 by declaration order, so
    /// inserting or reordering members changes what existing clients decode; add new modes at the
    /// end only.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="CacheMode", Namespace="http://www.GaldaLor.com/HgService/CacheMode/v_1.0")]
    public enum CacheModeEnum {
        
        /// <summary>
        /// First member takes value 0, the default for an unset field of this type, so a missing or
        /// uninitialised mode reads as unknown.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CM_UNKNOWN,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CM_PASSTHRU,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CM_WRITEAROUND,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CM_WRITETHRU,
    }

    /// <summary>
    /// Severities are ordered from most to least severe, fatal lowest after unknown; code comparing
    /// levels numerically depends on this order, so keep it when adding members.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="EventLogLevel", Namespace="http://www.GaldaLor.com/HgService/EventLogLevel/v_1.0")]
    public enum EventLogLevelEnum {
        
        /// <summary>
        /// Value 0, so an unset severity is unknown rather than being mistaken for a real level.
        /// </summary>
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
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SEV_DEBUG,
    }

    /// <summary>
    /// Unlike the other enums, fault codes have explicit values, so the wire numbers stay fixed
    /// even if members are reordered. A value not listed here fails to deserialize on the receiving
    /// side.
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
        /// Kept at 255, apart from the sequential codes, so new specific codes can be numbered from
        /// 5 without colliding with it.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FAULT_UNKNOWN = 255,
    }

    /// <summary>
    /// Every message must be signed and encrypted; a binding that cannot provide message protection
    /// fails when the service or channel opens. ConfigurationName ties this contract to the
    /// matching endpoint entry in the configuration file.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Name="HgService", Namespace="http://www.GaldaLor.com/HgService/v_1.0", ConfigurationName="IHgServiceV_1_0", ProtectionLevel=System.Net.Security.ProtectionLevel.EncryptAndSign)]
    public interface IHgService
    {
        /// <summary>
        /// Void operations with no IsOneWay setting are still request-reply, so the caller waits
        /// for completion and can receive the declared fault.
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

        [System.ServiceModel.OperationContractAttribute(Action="http://www.GaldaLor.com/HgService/HgResetDeviceCache/v_1.0")]
        [System.ServiceModel.FaultContractAttribute(typeof(flashaccel.HgFaultException), Action="urn:#HgResetDeviceCache", Name="HgFault", Namespace="http://www.GaldaLor.com/HgService/HgFault/v_1.0")]
        void HgResetDeviceCache(flashaccel.HgResetDeviceCacheRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.GaldaLor.com/HgService/HgClearPerfMetrics/v_1.0")]
        [System.ServiceModel.FaultContractAttribute(typeof(flashaccel.HgFaultException), Action="urn:#HgClearPerfMetrics", Name="HgFault", Namespace="http://www.GaldaLor.com/HgService/HgFault/v_1.0")]
        void HgClearPerfMetrics(flashaccel.HgClearPerfMetricsRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://www.GaldaLor.com/HgService/HgSetCacheOptions/v_1.0")]
        [System.ServiceModel.FaultContractAttribute(typeof(flashaccel.HgFaultException), Action="urn:#HgSetCacheOptions", Name="HgFault", Namespace="http://www.GaldaLor.com/HgService/HgFault/v_1.0")]
        void HgSetCacheOptions(flashaccel.HgSetCacheOptionsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.GaldaLor.com/HgService/HgStartCacheFormat/v_1.0")]
        [System.ServiceModel.FaultContractAttribute(typeof(flashaccel.HgFaultException), Action="urn:#HgStartCacheFormat", Name="HgFault", Namespace="http://www.GaldaLor.com/HgService/HgFault/v_1.0")]
        void HgStartCacheFormat(flashaccel.HgStartCacheFormatRequest request);

        /// <summary>
        /// Takes no argument, so it acts on whatever format is running rather than on a chosen
        /// device.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://www.GaldaLor.com/HgService/HgStopCacheFormat/v_1.0")]
        [System.ServiceModel.FaultContractAttribute(typeof(flashaccel.HgFaultException), Action="urn:#HgStopCacheFormat", Name="HgFault", Namespace="http://www.GaldaLor.com/HgService/HgFault/v_1.0")]
        void HgStopCacheFormat();
        
        /// <summary>
        /// Only the operations that return data set an explicit ReplyAction; the reply action
        /// strings are part of the wire contract and must match on both sides.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://www.GaldaLor.com/HgService/HgGetCacheFormatProgress/v_1.0", ReplyAction="http://www.GaldaLor.com/HgService/v_1.0/HgGetCacheFormatProgressResult")]
        [System.ServiceModel.FaultContractAttribute(typeof(flashaccel.HgFaultException), Action="urn:#HgGetCacheFormatProgress", Name="HgFault", Namespace="http://www.GaldaLor.com/HgService/HgFault/v_1.0")]
        flashaccel.HgGetCacheFormatProgressResult HgGetCacheFormatProgress();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.GaldaLor.com/HgService/HgGetCacheInfo/v_1.0", ReplyAction="http://www.GaldaLor.com/HgService/v_1.0/HgGetCacheInfoResult")]
        [System.ServiceModel.FaultContractAttribute(typeof(flashaccel.HgFaultException), Action="urn:#HgGetCacheInfo", Name="HgFault", Namespace="http://www.GaldaLor.com/HgService/HgFault/v_1.0")]
        flashaccel.HgGetCacheInfoResult HgGetCacheInfo(flashaccel.HgGetCacheInfoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.GaldaLor.com/HgService/HgGetCacheOptions/v_1.0", ReplyAction="http://www.GaldaLor.com/HgService/v_1.0/HgGetCacheOptionsResult")]
        [System.ServiceModel.FaultContractAttribute(typeof(flashaccel.HgFaultException), Action="urn:#HgGetCacheOptions", Name="HgFault", Namespace="http://www.GaldaLor.com/HgService/HgFault/v_1.0")]
        flashaccel.HgGetCacheOptionsResult HgGetCacheOptions();
    }

    /// <summary>
    /// Operational states have implicit values 0-5 by declaration order; add new states at the end
    /// only, so values already sent by existing peers keep their meaning.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name="OperationalState", Namespace="http://www.GaldaLor.com/HgService/OperationalState/v_1.0")]
    public enum OperationalStateEnum {
        
        /// <summary>
        /// Value 0, so an unset state reads as unknown rather than as disabled or normal.
        /// </summary>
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
}
