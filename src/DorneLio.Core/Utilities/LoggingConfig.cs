/*
 * Sends every log level from all loggers to the console with time, class name, level, message and
 * exception, replacing any existing NLog configuration.
 */
namespace DorneLio.Core.Utilities
{
	public static class LoggingConfig
	{
		public static void StartLogging ()
		{
			var config = new NLog.Config.LoggingConfiguration ();
			var consoleTarget = new NLog.Targets.ConsoleTarget ("consoleTarget") { 
				Layout = "${longdate} ${callsite:className=True:includeNamespace=False} ${level} ${message} ${exception}"
			};
			config.AddTarget(consoleTarget);
			config.AddRuleForAllLevels(consoleTarget, "*");
			NLog.LogManager.Configuration = config;
		}
	}
}
