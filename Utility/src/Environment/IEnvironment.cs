/*
 * Declares environment variable lookup by name, implemented over System.Environment.
 */
namespace Utility.Environment
{
    public interface IEnvironment
    {
        string GetEnvironmentVariable(string variableName);
    }
}
