/*
 * Reports a cloud environment only when the CLOUD_ENV variable matches the JalroTraValue constant,
 * ignoring case; an unset variable gives false.
 */
using System;

namespace Utility.Cloud
{
    public class CloudUtility : ICloudUtility
    {
        public bool IsCloudEnv()
        {
            return String.Equals(System.Environment.GetEnvironmentVariable(CloudUtilityConstants.CloudEnvVariableName), CloudUtilityConstants.JalroTraValue, StringComparison.OrdinalIgnoreCase);
        }
    }
}
