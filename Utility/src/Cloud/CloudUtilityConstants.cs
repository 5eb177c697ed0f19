/*
 * Holds the environment variable name and the value CloudUtility compares against.
 */
namespace Utility.Cloud
{
    public static class CloudUtilityConstants
    {
        public const string CloudEnvVariableName = "CLOUD_ENV";
        public const string JalroTraValue = "JALROTRA";
    }
}
