/*
 * Holds the shared command log, the lookup tables that turn option names typed by the user into
 * the values written to WMI properties, and helpers that read WMI properties and format byte
 * arrays as hex. For each option kind, a display-name array checks input case-insensitively, a
 * hashtable keyed by the lowercase name gives the value to store, and an enum fixes the numbers.
 * Callers lower-case the input before the hashtable lookup because the keys are lowercase. The
 * property readers log a warning and return a default value instead of throwing.
 */
using System;
using System.Collections;
using System.Management;


namespace flashaccel
{
	///////
	//
	// HgUtility
	//
	// internal common utility class for the module
	//
	//
	public static class HgUtility
	{
		/// <summary>
		/// Commands write through this one instance, so their output goes to FA-PSCmdletLog.txt
		/// beside the assembly.
		/// </summary>
		public static LogUtility HgPSCmdletLog = new LogUtility("FA-PSCmdletLog.txt");
 
        /// <summary>
        /// The values are booleans, not integers: CACHE_ENABLED (1) converts to true and
        /// CACHE_DISABLED (0) to false, so "enabled" maps to true.
        /// </summary>
        public static Hashtable AdminStatesHT = new Hashtable() 
        {
            { "enabled",  Convert.ToBoolean(AdminStatesEnum.CACHE_ENABLED) },
            { "disabled", Convert.ToBoolean(AdminStatesEnum.CACHE_DISABLED)},
         };

        /// <summary>
        /// The index order matches AdminStatesEnum, with Disabled at 0 and Enabled at 1. Callers
        /// match entries against input ignoring case, so "ENABLED" passes.
        /// </summary>
        public static string[] AdminStates =
        {
            "Disabled",
            "Enabled"
        };

        public static string[] OperationalStates =
        {
            "Disabled",
            "Normal",
            "Pending",
            "Degraded",
            "Failed"
        };

        public enum AdminStatesEnum : int
        {
            CACHE_DISABLED = 0,
            CACHE_ENABLED
        }

        /// <summary>
        /// The values are boxed Int32s taken from CacheModeEnum, so "writethru" gives 2.
        /// </summary>
        public static Hashtable CacheModeHT = new Hashtable() 
        {
            { "passthru",  (Int32)CacheModeEnum.CM_PASSTHRU },
            { "writearound", (Int32)CacheModeEnum.CM_WRITEAROUND},
            { "writethru",  (Int32)CacheModeEnum.CM_WRITETHRU  }
         };

        public static string[] CacheModes =
        {
            "PassThru",
            "WriteAround",
            "WriteThru"
        };

        public enum CacheModeEnum : int
        {
            CM_PASSTHRU = 0,
            CM_WRITEAROUND,
            CM_WRITETHRU
        }

        /// <summary>
        /// The keys run in severity order, from "fatal" at 0 to "debug" at 5, matching
        /// EventLogLevelEnum.
        /// </summary>
        public static Hashtable EventLogLevelHT = new Hashtable() 
        {
            { "fatal", (Int32)EventLogLevelEnum.SEV_FATAL },
            { "failure", (Int32)EventLogLevelEnum.SEV_FAILURE },
            { "error", (Int32)EventLogLevelEnum.SEV_ERROR },
            { "warning", (Int32)EventLogLevelEnum.SEV_WARNING },
            { "informational", (Int32)EventLogLevelEnum.SEV_INFO },
            { "debug", (Int32)EventLogLevelEnum.SEV_DEBUG }
         };

        public static string[] EventLogLevels =
        {
            "Fatal",
            "Failure",
            "Error",
            "Warning",
            "Informational",
            "Debug"
        };

        public enum EventLogLevelEnum : int
        {
            SEV_FATAL = 0,
            SEV_FAILURE,
            SEV_ERROR,
            SEV_WARNING,
            SEV_INFO,
            SEV_DEBUG
        }

        /// <summary>
        /// Any exception is caught: a missing property, a null object, or a value that cannot be
        /// cast to T, including a null value unboxed to a value type. Each is logged with the same
        /// warning and turned into default(T). Callers must therefore treat 0, false or null as
        /// possibly meaning "not read".
        /// </summary>
        public static T GetPropertyValue<T>(ManagementObject ManagementObject, string Property)
        {
            try
            {
                return (T)ManagementObject.Properties[Property].Value;
            }
            catch
            {
                // A null object has no class path to report, so the shorter message is written.
                if (ManagementObject != null)
                {
                    HgPSCmdletLog.WriteLine("WARNING: The " + Property + " not found in " + ManagementObject.ClassPath.ToString());
                }
                else
                {
                    HgPSCmdletLog.WriteLine("WARNING: The " + Property + " not found ");
                }
                return default(T);
            }
        }

        /// <summary>
        /// This overload follows the same rules as the one above, for objects typed only as
        /// ManagementBaseObject.
        /// </summary>
        public static T GetPropertyValue<T>(ManagementBaseObject ManagementBaseObject, string Property)
        {
            try
            {
                return (T)ManagementBaseObject.Properties[Property].Value;
            }
            catch
            {
                if (ManagementBaseObject != null)
                {
                    HgPSCmdletLog.WriteLine("WARNING: The " + Property + " not found " + ManagementBaseObject.ClassPath.ToString());
                }
                else
                {
                    HgPSCmdletLog.WriteLine("WARNING: The " + Property + " not found ");
                }
                return default(T);
            }
        }

		/// <summary>
		/// Emits two lowercase hex digits per byte, for example bytes 0x0A and 0xFF with length 2
		/// give "0aff". If length runs past the array, the digits built so far are returned and the
		/// mismatch is logged; a null array, a property with no value, gives the empty string.
		/// </summary>
		public static String HexStreamToString(Byte[] byteArray, int length)
        {
            string result = string.Empty;
            try
            {
                // A length of zero or less skips the loop and returns the empty string without
                // touching the array.
                for (int i = 0; i < length; i++)
                {
                    result = result + byteArray[i].ToString("x2");
                }
            }
            catch
            {
                // The warning is written only when a non-null array's length differs from the
                // requested count. Other failures return the partial string without logging.
                if (byteArray != null && byteArray.Length != length)
                {
                    HgPSCmdletLog.WriteLine("WARNING: The length of an array " + length + " does not match the input" + byteArray.Length);
                }
            }

            return result;
        }
	}
}
