/*
 * Registers the windows, the calibration manager and the background services as singletons in the
 * dependency-injection container, so each type resolves to one shared instance. AddMyViews and
 * AddMyServices return the same collection they receive, so startup code can chain them. The
 * static IsTest switch decides which IPInfo address the IP property returns.
 */
using Microsoft.Extensions.DependencyInjection;
using VelbeDor.Calibration;
using VelbeDor.Services;
using VelbeDor.Setting;
using VelbeDor.Views.Controller;
using OssClientInfo;
using VelbeDor.Views.HandWindow;
using VelbeDor.Views.Setting;

namespace VelbeDor.Extensions
{
    public static class ServiceCollectionExtensions
    {

        public static bool IsTest = false;
        public static bool isControllerModule =false;
        /// <summary>
        /// The address is recomputed on every read, so changing IsTest at runtime affects the next
        /// access: true calls GetUpdateIPAddress_Test and false calls GetUpdateIPAddress.
        /// </summary>
        public static string IP=> IsTest?IPInfo.GetUpdateIPAddress_Test() : IPInfo.GetUpdateIPAddress();
        public static IServiceCollection AddMyViews(this IServiceCollection services)
        {
            services.AddSingleton<CalibrationManager>();

            services.AddSingleton<MainWindow>();

            services.AddSingleton<CalibrationWindow>();

            services.AddSingleton<SettingWindow>();

            services.AddSingleton<HandWindow>();
            services.AddSingleton<ControllerWindow>();
            services.AddSingleton<ControllerCalibrationWindow>();
            services.AddSingleton<AboutUs>();
            services.AddSingleton<FirmwareUpdateWindow>();
            services.AddSingleton<HandSettingWindow>();
            return services;
        }



        public static IServiceCollection AddMyServices(this IServiceCollection services)
        {
            services.AddSingleton<DeviceManager>();
            // Resolving IDeviceManager returns the DeviceManager singleton itself, not a second
            // instance, so both lookups share its events and state.
            services.AddSingleton<IDeviceManager>(sp => sp.GetRequiredService<DeviceManager>());
            services.AddSingleton<TelemetryService>();
            services.AddSingleton<VrSnapshotProvider>();
            services.AddSingleton<VrCommandHandler>();
            services.AddSingleton<VrIpcServer>();
            services.AddSingleton<SteamVrBatteryReporter>();
            return services;
        }      
    }
}
