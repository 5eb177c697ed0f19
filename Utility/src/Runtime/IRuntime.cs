/*
 * Declares the operating system platform check that Runtime forwards to RuntimeInformation.
 */
using System.Runtime.InteropServices;

namespace Utility.Runtime
{
    public interface IRuntime
    {
        bool IsOSPlatform(OSPlatform osPlatform);
    }
}
