/*
 * Shared base for the cache cmdlets: it holds the connection parameters, runs WMI queries and
 * method calls, and turns WMI failures into terminating errors. The first query builds
 * ConnectionOptions from Credential, or from the caller's own identity when none is given, and
 * later queries reuse it. Each query opens the scope \\ComputerName\root\<namespace> and applies
 * Timeout, in seconds, to enumeration and to method calls. HgHandleWmiMangementException is the
 * common exit for ManagementException, both here and in the derived commands. The disk helpers map
 * between "DiskN" names and \\.\PHYSICALDRIVEN device IDs.
 */
using System;
using System.Management.Automation;
using System.Management;
using System.Threading;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace flashaccel
{
    public class CommandBase : PSCmdlet
    {
         
        /// <summary>
        /// Resource name passed to ShouldProcess by commands that act on the whole cache.
        /// </summary>
        public const string CacheResource = "FlashAccel Cache";
        /// <summary>
        /// A dot addresses the local machine, giving a scope path such as \\.\root\WMI.
        /// </summary>
        private string computername = ".";
        private PSCredential credential = null;
        /// <summary>
        /// Whole seconds, turned into a TimeSpan for both query enumeration and method invocation;
        /// the default of 5 gives five seconds.
        /// </summary>
        private int timeout = 5; // 5 seconds.
        private bool force = false;
        /// <summary>
        /// Built lazily on the first query and then reused until Credential is bound again, as it is
        /// for each pipeline record that carries one.
        /// </summary>
        ConnectionOptions connection = null;
        
        [Parameter(Mandatory = false, 
                    ValueFromPipeline=true, 
                    ValueFromPipelineByPropertyName=true)]
        public string ComputerName
        {
            get { return computername; }
            set { computername = value; }
        }

        [Credential]
        [Parameter(Mandatory = false, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true)]
        public PSCredential Credential
        {
            get { return credential; }
            // Clearing the connection makes the next query rebuild it with the new credential.
            set { credential = value; connection = null; }
        }

        [Parameter(Mandatory = false,
                    ValueFromPipeline = true,
                    ValueFromPipelineByPropertyName = true)]
        public int Timeout
        {
            set { timeout = value; }
            get { return timeout; }
        }

        /// <summary>
        /// Lets derived commands skip their ShouldContinue prompt; ShouldProcess still applies.
        /// </summary>
        [Parameter(Mandatory = false,
                    ValueFromPipeline = true,
                    ValueFromPipelineByPropertyName = true)]
        public SwitchParameter Force
        {
            set { force = value; }
            get { return force; }
        }

        /// <summary>
        /// Returns every instance of classname in the given namespace, with no filter.
        /// </summary>
        protected ManagementObjectCollection HgGetWmiObjects(string wminamespace, string classname)
        {
            ManagementObjectCollection ManagementObjects = null;
            try
            {
                if (connection == null) 
                {
                    HgCreatConnectionOptions();
                }
 
                // The namespace is appended under root, so "WMI" becomes \\<computer>\root\WMI and
                // "CIMV2" becomes \\<computer>\root\CIMV2.
                ManagementScope scope = new ManagementScope("\\\\" + computername + "\\root\\" + wminamespace, connection);
                ObjectQuery query = new ObjectQuery("SELECT * FROM " + classname);
                EnumerationOptions options = new EnumerationOptions();
                options.Timeout = new TimeSpan(0, 0, timeout);
                // The WQL text goes to the verbose stream, visible with -Verbose.
                WriteVerbose(query.QueryString);
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope,
                                                                                    query,
                                                                                    options);

                ManagementObjects = searcher.Get();
  
                // Validate collection. 
                foreach (ManagementObject obj in ManagementObjects)
                {
                    break;
                }
            }
            catch (ManagementException e)
            {
                 HgUtility.HgPSCmdletLog.WriteLine("ERROR: WMI Query for Class " + classname + " in namespace " + wminamespace + " failed reason = " + e.Message); 
                  // The handler always ends with ThrowTerminatingError, so this path does not go
                  // on to the return below.
                  HgHandleWmiMangementException(e);
            }
            return ManagementObjects;
        }

 
        /// <summary>
        /// Same as the unfiltered query, but selects instances whose InstanceId property equals
        /// InstanceValue. InstanceId is placed in the WQL unquoted, so it must be a property name.
        /// </summary>
        protected ManagementObjectCollection HgGetWmiObjects(string wminamespace, 
                                                              string classname, 
                                                              string InstanceId,
                                                              string InstanceValue)
        {
            ManagementObjectCollection ManagementObjects = null;
            try
            {
                if (connection == null) 
                {
                    HgCreatConnectionOptions();
                }

                ManagementScope scope = new ManagementScope("\\\\" + computername + "\\root\\" + wminamespace, connection);
                
                // Backslashes are doubled before quotes are escaped, so \\.\PHYSICALDRIVE3 becomes
                // \\\\.\\PHYSICALDRIVE3 inside the quoted WQL literal; a null value is searched as
                // ''.
                string escapedValue = (InstanceValue == null) ? "" : InstanceValue.Replace("\\", "\\\\").Replace("'", "\\'");
                ObjectQuery query = new ObjectQuery("SELECT * FROM " +
                                                     classname +
                                                     " WHERE " + InstanceId + " = '" +
                                                     escapedValue + "'");
                EnumerationOptions options = new EnumerationOptions();
                options.Timeout = new TimeSpan(0, 0, timeout);

                WriteVerbose(query.QueryString);
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope,
                                                                                    query,
                                                                                    options);
                
                ManagementObjects = searcher.Get();
 
                // Validate collection. 
                foreach (ManagementObject obj in ManagementObjects)
                {
                    break;
                }
            }
            catch (ManagementException e)
            {
                HgUtility.HgPSCmdletLog.WriteLine("ERROR: WMI Query for Instance " + InstanceValue + " in class " + classname + " in namespace " + wminamespace + " failed reason = " + e.Message); 
                 HgHandleWmiMangementException(e);
            }
            return ManagementObjects;
        }

        /// <summary>
        /// Invokes Method with the given input parameters and the shared timeout, and treats a
        /// nonzero ReturnCode in the output as failure.
        /// </summary>
        protected void HgExecuteWmiMethod(ManagementObject ManagementObject,
                                            string Method, 
                                            ManagementBaseObject inParams)
        {
            try
            {
                // Builds " Name=Value" pairs only for the log line; for FormatCache this lists its
                // four parameters.
                string inParams_string = "";
                if (inParams != null)
                {
                    foreach (PropertyData p in inParams.Properties)
                    {
                        inParams_string += " " + p.Name + "=" + p.Value;
                    }
                }

                HgUtility.HgPSCmdletLog.WriteLine("INFO: Executing " + Method + " on " + ManagementObject.ClassPath.ToString() + inParams_string);
                
                InvokeMethodOptions wmimethodoptions = new InvokeMethodOptions();
                wmimethodoptions.Timeout = new TimeSpan(0, 0, timeout);
                ManagementBaseObject outParams = ManagementObject.InvokeMethod(Method,
                                                                                 inParams, 
                                                                                 wmimethodoptions);
                // The output must carry a uint ReturnCode, where zero means success; a code of 5
                // is logged as 0x00000005.
                if ((uint)(outParams["ReturnCode"]) != 0)
                {
                    HgUtility.HgPSCmdletLog.WriteLine("ERROR: " + Method + " execution failed reason = 0x" + ((uint)(outParams["ReturnCode"])).ToString("X8"));
                    // This exception is caught by the catch below and goes through the same
                    // handler as WMI errors raised by InvokeMethod.
                    throw new ManagementException(Method + " execution failed reason = 0x" + ((uint)(outParams["ReturnCode"])).ToString("X8"));
                }

                HgUtility.HgPSCmdletLog.WriteLine("INFO: " + Method + " execution succeeded");               
            }
            catch (ManagementException e)
            {
                 HgHandleWmiMangementException(e);
            }

        }

        /// <summary>
        /// Every branch calls ThrowTerminatingError, so this method never returns normally. The WMI
        /// status only picks the message and ErrorCategory: Timedout becomes OperationTimeout, and
        /// any unlisted status falls to NotSpecified.
        /// </summary>
        public void HgHandleWmiMangementException(ManagementException e)
        {
            if (e.ErrorCode.Equals(ManagementStatus.NotFound) || 
                e.ErrorCode.Equals(ManagementStatus.InvalidClass))
            {
                ThrowTerminatingError(new ErrorRecord(e,
                                                       "Please verify the cmdlet arguments.",
                                                       ErrorCategory.ObjectNotFound,
                                                       this));
            }
            else if (e.ErrorCode.Equals(
                ManagementStatus.Timedout))
            {
                ThrowTerminatingError(new ErrorRecord(e,
                                                       "Operation timed out.  Please retry the command.",
                                                       ErrorCategory.OperationTimeout,
                                                       this));
            }
            else if (e.ErrorCode.Equals(ManagementStatus.NotSupported))
            {
                ThrowTerminatingError(new ErrorRecord(e,
                                                       "The operation is not supported.  Please verify the cmdlet arguments.",
                                                       ErrorCategory.NotImplemented,
                                                       this));
            }
            else if (e.ErrorCode.Equals(ManagementStatus.InvalidQuery))
            {
                ThrowTerminatingError(new ErrorRecord(e,
                                                       "The WMI query failed.  Please verify the cmdlet arguments.",
                                                       ErrorCategory.InvalidArgument,
                                                       this));
            }
            else
            {
                ThrowTerminatingError(new ErrorRecord(e,
                                                       "Generic WMI error detected.  Please verify the cmdlet arguments.",
                                                       ErrorCategory.NotSpecified,
                                                       this));
            }
        }

        /// <summary>
        /// Fills the shared connection field that both query overloads use.
        /// </summary>
        private void HgCreatConnectionOptions() {
             try {
                connection = new ConnectionOptions(); 
                if (credential != null)
                {
                    // With a credential, the user name, password and an NTLM domain authority come
                    // from it, with packet privacy and privileges enabled.
                    connection.Username = credential.GetNetworkCredential().UserName;
                    string domain = credential.GetNetworkCredential().Domain;
                    connection.Password = credential.GetNetworkCredential().Password;
                    connection.Authority = "ntlmdomain:" + domain;
                    connection.Authentication = AuthenticationLevel.PacketPrivacy;
                    connection.EnablePrivileges = true;
                }
                else  
                {
                    // Without a credential, the connection impersonates the caller's own identity,
                    // still with packet privacy.
                    connection.Impersonation = ImpersonationLevel.Impersonate;
                    connection.Authentication = AuthenticationLevel.PacketPrivacy;
                }
                
            }
            catch (System.Exception e)
            {
                // Any failure here is reported as an OperationTimeout terminating error that
                // carries the message and stack trace.
                HgUtility.HgPSCmdletLog.WriteLine("ERROR: WMI Connection Creation failed reason = " + e.Message);
               ThrowTerminatingError(new ErrorRecord(
                            new System.Exception(
                                String.Format("WMI Connection Creation failed .\n Details: \n Wmi Operation timedout: {0} \n Stack Trace : \n{1}", e.Message, e.StackTrace)),
                                "WMI query failed to complete",
                                ErrorCategory.OperationTimeout,
                                this));  
            }
        }


        /// <summary>
        /// Resolves a name like "Disk3" to the serial number of \\.\PHYSICALDRIVE3. Matching ignores
        /// case, as the query does, so "disk3" finds it too; a drive with no serial number gives null.
        /// </summary>
        protected string HgGetSerialNumberforDisk(string disk) {

           bool foundDisk = false;
           string SerialNumber = null;
            // Input "disk7" queries DeviceID \\.\PHYSICALDRIVE7; if the input has no trailing
            // digits, the filter ends at PHYSICALDRIVE.
            foreach (ManagementObject diskDrive in HgGetWmiObjects("CIMV2", "Win32_DiskDrive", "DeviceID", @"\\.\PHYSICALDRIVE" + System.Text.RegularExpressions.Regex.Match(disk, @"disk(?<1>\d+)$", RegexOptions.IgnoreCase).Groups[1].ToString()))
            {

               // Each result's name is rebuilt and compared again, so only an exact name match
               // sets foundDisk.
               string DiskId = "Disk" + System.Text.RegularExpressions.Regex.Match(diskDrive["DeviceID"].ToString(), @"PHYSICALDRIVE(?<1>\d+)$", RegexOptions.IgnoreCase).Groups[1].ToString();

               if (String.Equals(disk, DiskId, StringComparison.OrdinalIgnoreCase)) 
               {
                   SerialNumber = HgUtility.GetPropertyValue<string>(diskDrive, "SerialNumber");
                   foundDisk = true;
                   break;
               }
            }
            // No matching drive ends the command with an ObjectNotFound terminating error.
            if (!foundDisk)
            {
                ThrowTerminatingError(new ErrorRecord(
                                new System.Exception(disk + "not found"),
                                "Specified disk not found",
                                ErrorCategory.ObjectNotFound,
                                this));
                return null;

            }
            return SerialNumber;
        }

        /// <summary>
        /// Returns quietly for an accepted name; otherwise it ends the command with an
        /// InvalidArgument terminating error.
        /// </summary>
        protected void ValidateDisk(string disk)
        {
             WriteVerbose("Validating Disk Entry " + disk);

             // The pattern is unanchored, so any input that contains "disk" followed by a digit
             // passes, such as "disk12" or "mydisk1a".
             if (Regex.IsMatch(disk, @"disk[0-9]+", RegexOptions.IgnoreCase))
             {
                   return;
             }
             ThrowTerminatingError(new ErrorRecord(
                                            new System.Exception(
                                                "Input Not Valid, " + disk),
                                                "Input not valid",
                                                ErrorCategory.InvalidArgument,
                                                 this));              
        }


}
}
