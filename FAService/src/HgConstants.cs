using System;
using System.Collections;

namespace flashaccel
{
	///////
	//
	// HgConstants
	//
	// maps between the service's wire enums and the words the FA cmdlets take and print
	//
	//
	public static class HgConstants
	{
        /// <summary>
        /// Indexed by (int)AdminStateEnum; entry 0 is the unset value, never passed to a cmdlet.
        /// </summary>
        public static string[] AdminStates =
        {
            "Unknown",
            "Disabled",
            "Enabled"
        };

        /// <summary>
        /// Indexed by (int)CacheModeEnum, entry 0 being unset.
        /// </summary>
        public static string[] CacheModes =
        {
            "Unknown",
            "PassThru",
            "WriteAround",
            "WriteThru"
        };

        /// <summary>
        /// Indexed by (int)EventLogLevelEnum, entry 0 being unset.
        /// </summary>
        public static string[] EventLogLevels =
        {
            "Unknown",
            "Fatal",
            "Failure",
            "Error",
            "Warning",
            "Informational",
            "Debug"
        };

        /// <summary>
        /// Keys are the lowercase words a cmdlet prints; values are boxed wire enums.
        /// </summary>
        public static Hashtable AdminStatesHT = new Hashtable()
        {
            { "disabled", AdminStateEnum.AS_DISABLED },
            { "enabled", AdminStateEnum.AS_ENABLED }
        };

        public static Hashtable CacheModesHT = new Hashtable()
        {
            { "passthru", CacheModeEnum.CM_PASSTHRU },
            { "writearound", CacheModeEnum.CM_WRITEAROUND },
            { "writethru", CacheModeEnum.CM_WRITETHRU }
        };

        public static Hashtable EventLogLevelsHT = new Hashtable()
        {
            { "fatal", EventLogLevelEnum.SEV_FATAL },
            { "failure", EventLogLevelEnum.SEV_FAILURE },
            { "error", EventLogLevelEnum.SEV_ERROR },
            { "warning", EventLogLevelEnum.SEV_WARNING },
            { "informational", EventLogLevelEnum.SEV_INFO },
            { "debug", EventLogLevelEnum.SEV_DEBUG }
        };

        public static Hashtable CacheOpStatesHT = new Hashtable()
        {
            { "disabled", OperationalStateEnum.OP_DISABLED },
            { "normal", OperationalStateEnum.OP_NORMAL },
            { "pending", OperationalStateEnum.OP_PENDING },
            { "degraded", OperationalStateEnum.OP_DEGRADED },
            { "failed", OperationalStateEnum.OP_FAILED }
        };
	}
}
