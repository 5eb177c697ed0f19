/*
 * Reports whether the process runs on the given platform by asking RuntimeInformation directly.
 */
using System.Runtime.InteropServices;

namespace Utility.Runtime
{
    public class Runtime : IRuntime
    {
        public bool IsOSPlatform(OSPlatform osPlatform)
        {
            return RuntimeInformation.IsOSPlatform(osPlatform);
        }
    }
}
