/*
 * Declares the cloud environment check that CloudUtility answers from an environment variable.
 */
namespace Utility.Cloud
{
    public interface ICloudUtility
    {
        bool IsCloudEnv();
    }
}
