using System.IO;
using System.Threading.Tasks;
using log4net;
using log4net.Config;

namespace MELVOLIX.Libraries.Logging
{
    public static class LogExtensions
    {
        /// <summary>
        /// The log4net property that log4net.config names its log file by.
        /// </summary>
        private const string LogFileProperty = "LogFileName";

        /// <summary>
        /// Configures log4net from log4net.config in configFolder, logging to a file named after the
        /// application in logFolder, or in a logs folder beside the config when logFolder is null.
        /// </summary>
        public static Task Initialize(string applicationName, string environmentName, string logFolder, string configFolder)
        {
            logFolder = logFolder ?? Path.Combine(configFolder, "logs");
            GlobalContext.Properties[LogFileProperty] = Path.Combine(logFolder, applicationName + ".log");

            var repository = LogManager.GetRepository(typeof(LogExtensions).Assembly);
            XmlConfigurator.Configure(repository, new FileInfo(Path.Combine(configFolder, "log4net.config")));
            return Task.CompletedTask;
        }
    }
}
