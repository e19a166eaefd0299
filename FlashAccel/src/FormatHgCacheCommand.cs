/*
 * Formats the cache through the FormatCache WMI method on the first HG_GLOBAL_INFO instance. The
 * cache must already be administratively disabled. The user must confirm through ShouldProcess
 * and, unless -Force is given, through ShouldContinue. The four parameters default to 0 when not
 * bound, and FormatCache receives them unchanged.
 */
using System;
using System.Management.Automation;
using System.Management;

namespace flashaccel
{
    [Cmdlet("Format", "FACache", SupportsShouldProcess = true)]
        public class FormatHgCacheCommand : CommandBase
    {
        ulong replacementPolicy = 0;
        uint blockSize = 0;
        uint blocksPerChunk = 0;
        uint sizeLimitGb = 0;

        [Parameter(Mandatory = false,
                    ValueFromPipeline = true,
                    ValueFromPipelineByPropertyName = true)]
        public ulong ReplacementPolicy
        {
            set { replacementPolicy = value; }
            get { return replacementPolicy; }
        }

        [Parameter(Mandatory = false,
                    ValueFromPipeline = true,
                    ValueFromPipelineByPropertyName = true)]
        public uint BlockSize
        {
            set { blockSize = value; }
            get { return blockSize; }
        }

        [Parameter(Mandatory = false,
                    ValueFromPipeline = true,
                    ValueFromPipelineByPropertyName = true)]
        public uint BlocksPerChunk
        {
            set { blocksPerChunk = value; }
            get { return blocksPerChunk; }
        }

        [Parameter(Mandatory = false,
                    ValueFromPipeline = true,
                    ValueFromPipelineByPropertyName = true)]
        public uint SizeLimitGb
        {
            set { sizeLimitGb = value; }
            get { return sizeLimitGb; }
        }

        protected override void ProcessRecord()
        {
            try
            {
                HgUtility.HgPSCmdletLog.WriteLine("INFO: Processing Command Format-FACache -ReplacementPolicy " + replacementPolicy.ToString() +
                                                  " -BlockSize " + blockSize.ToString() +
                                                  " -BlocksPerChunk " + blocksPerChunk.ToString() +
                                                  " -SizeLimitGb " + sizeLimitGb.ToString());
                
                  
                    // Only the first instance is handled: the break at the end of the body runs
                    // whether or not the format was confirmed.
                    foreach (ManagementObject cache in HgGetWmiObjects("WMI",
                                                                       "HG_GLOBAL_INFO"))
                    {
                        // HgCacheInfo maps the raw AdminState flag to a text label; lowering it
                        // before the check lets any casing of "disabled" pass.
                        HgCacheInfo cacheInfo = new HgCacheInfo(cache);
                        if (cacheInfo.AdminState.ToLower() != "disabled")
                        {
                            // Formatting an enabled cache is refused with an InvalidOperation
                            // terminating error before any prompt is shown.
                            ThrowTerminatingError(new ErrorRecord(new Exception("Cache AdminState must be disabled before formatting."),
                                              "Please disable cache via the Set-FACache cmdlet.",
                                              ErrorCategory.InvalidOperation,
                                              null));
                        }
                        // -WhatIf makes ShouldProcess return false; -Force skips only the
                        // ShouldContinue prompt.
                        if (ShouldProcess(CacheResource) &&
                                (Force ||
                                ShouldContinue("Are you sure you want to perform the operation?",
                                                "The command will FORMAT THE CACHE DEVICE ERASING ALL PRIOR DATA.")))
                        {
                            // GetMethodParameters returns an object shaped for FormatCache, so the
                            // property names set below must match that method's parameters.
                            ManagementBaseObject inParams = cache.GetMethodParameters("FormatCache");
                            inParams["ReplacementPolicy"] = replacementPolicy;
                            inParams["BlockSize"] = blockSize;
                            inParams["BlocksPerChunk"] = blocksPerChunk;
                            inParams["SizeLimitGb"] = sizeLimitGb;

                            // A nonzero ReturnCode from FormatCache ends the command through the
                            // base class handler.
                            HgExecuteWmiMethod(cache, "FormatCache", inParams);
                        }
                        break;


                    }


                

            }
            catch (ManagementException e)
            {
                // Reached for WMI errors raised outside HgExecuteWmiMethod, such as from the query
                // or from GetMethodParameters.
                HgUtility.HgPSCmdletLog.WriteLine("ERROR: Format-FACache Command failed reason = " + e.Message);
              HgHandleWmiMangementException(e);
            }    
            catch (Exception e)
            {
                HgUtility.HgPSCmdletLog.WriteLine("ERROR: Format-FACache Command failed reason = " + e.Message);
             ThrowTerminatingError(new ErrorRecord(e, "Operation failed to complete.", ErrorCategory.NotSpecified, this));
            }
        }
    }

}
