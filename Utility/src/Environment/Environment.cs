/*
 * Passes environment variable reads straight to System.Environment, which returns null for an
 * unset variable.
 */
using System.Diagnostics.CodeAnalysis;

namespace Utility.Environment
{
    [ExcludeFromCodeCoverage]
    public class Environment : IEnvironment
    {
        public string GetEnvironmentVariable(string variableName)
        {
            return System.Environment.GetEnvironmentVariable(variableName);
        }
    }
}
