/*
 * Sets up the host's logging and layered configuration. Logging takes its levels from the
 * "Logging" section and writes to console, debug output and Serilog. Each configuration source
 * overrides the ones added before it, so the command line wins over environment variables, which
 * win over the JSON files.
 */
using ZalroNo.Licensing;
using ZalroNo.Licensing.Channel;
using ZalroNo.Licensing.Features;
using ZalroNo.Licensing.Floating;
using ZalroNo.Licensing.Trial;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.WPF.Licensing;
using ZalroNo.Section.WPF.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using System.Net.Http;
using System.Windows;

namespace ZalroNo.Section.WPF;

public static class AppMixins
{
	private const string
		HostSettingsFile = "hostsettings.json",
		AppSettingsFilePrefix = "appsettings",
		Prefix = "PREFIX_";

	internal static IHostBuilder ConfigureLogging(this IHostBuilder hostBuilder)
	{
		return hostBuilder.ConfigureLogging((hostContext, configLogging) =>
		{
			configLogging.AddConfiguration(hostContext.Configuration.GetSection(key: "Logging"));
			configLogging.AddConsole();
			configLogging.AddDebug();
			configLogging.AddSerilog();
		});
	}

	internal static IHostBuilder ConfigureConfiguration(this IHostBuilder hostBuilder,
		string[] args)
	{
		return hostBuilder.UseContentRoot(AppContext.BaseDirectory)
			.ConfigureHostConfiguration(configHost =>
			{
				configHost.SetBasePath(AppContext.BaseDirectory);
				// Turns off file watching, so edits to the JSON files are not picked up while the
				// application runs.
				configHost.AddInMemoryCollection(new Dictionary<string, string?>
				{
					["hostBuilder:reloadConfigOnChange"] = "false"
				});
				configHost.AddJsonFile(HostSettingsFile, optional: true);
				// The prefix is stripped from the name, so PREFIX_environment sets the host's
				// environment name.
				configHost.AddEnvironmentVariables(Prefix);
				configHost.AddCommandLine(args);
			})
			.ConfigureAppConfiguration((hostContext, configApp) =>
			{
				// Added first, so every later source can override the shipped seat backend
				// address.
				configApp.AddInMemoryCollection(LicensingServices.ShippedConfiguration);
				configApp.AddJsonFile(path: $"{AppSettingsFilePrefix}.json", optional: true);

				// With the environment "Staging", for example, appsettings.Staging.json is read.
				if (!string.IsNullOrEmpty(hostContext.HostingEnvironment.EnvironmentName))
				{
					configApp.AddJsonFile(
						path: $"{AppSettingsFilePrefix}.{hostContext.HostingEnvironment.EnvironmentName}.json",
						optional: true);
				}

				configApp.AddEnvironmentVariables(Prefix);

				configApp.AddCommandLine(args);
			});
	}
}
