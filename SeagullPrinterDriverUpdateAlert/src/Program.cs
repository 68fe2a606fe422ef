/*
 * Builds configuration from an optional appsettings.json in the executable's folder. It then runs
 * a host that can run as a Windows service, with two hosted background services and the operation
 * classes they depend on.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Seagull.PrinterDriver.Operations;
using Seagull.PrinterDriver.Operations.Interfaces;
using System;
using System.Threading.Tasks;

namespace Seagull.PrinterDriver.UpdateAlert
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            // With reloadOnChange, edits to the file are picked up while the service is running.
            var configuration = new ConfigurationBuilder()
               .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
               .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
               .Build();

            await CreateHostBuilder(configuration, args).Build().RunAsync();

            static IHostBuilder CreateHostBuilder(IConfiguration configuration, string[] args)
            {
                // AddConfiguration appends these values after the default builder's sources, so on
                // a conflict they take precedence.
                return Host.CreateDefaultBuilder(args)
                    .ConfigureAppConfiguration(builder => builder.AddConfiguration(configuration))
                    .ConfigureServices((hostContext, services) =>
                    {
                        services.AddScoped<ILocalDataOperations, LocalDataOperations>();
                        services.AddScoped<IRegistryOperations, RegistryOperations>();
                        services.AddScoped<ICloudOperations, CloudOperations>();

                        // Both hosted services start when the host starts and stop when it stops.
                        services.AddHostedService<PrintJobQueueProcessor>();
                        services.AddHostedService<SyncPrintJobs>();
                    })
                    .UseWindowsService();
            }
        }
    }
}
