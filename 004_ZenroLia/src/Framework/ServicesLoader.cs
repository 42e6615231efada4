/*
 * Registers every class tagged with a service, view-model or view attribute, then adds fixed
 * singletons and interface forwards. TryAdd means the first descriptor for a service type wins,
 * whether it came from an earlier call or an earlier scanned class.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using ZenroLia.Framework.Service;
using ZenroLia.Service;
using ZenroLia.Service.Overlay;
using System.Reflection;

namespace ZenroLia.Framework
{
    public static class ServicesLoader
    {
        public static IServiceCollection AutoRegServices(this IServiceCollection services, IEnumerable<Assembly>? assemblies = null)
        {
            // Each attribute is cast to the shared base type so the three scans can be
            // concatenated in the order services, view models, views.
            var serviceCom = from service in TypeScanner.GetTypesWithAttribute<ServiceRegisterAttribute>(assemblies) select (service.type, (FrameServiceRegisterAttribute)service.attribute);
            var viewModelCom = from service in TypeScanner.GetTypesWithAttribute<ViewModelRegisterAttribute>(assemblies) select (service.type, (FrameServiceRegisterAttribute)service.attribute);
            var viewCom = from service in TypeScanner.GetTypesWithAttribute<ViewRegisterAttribute>(assemblies) select (service.type, (FrameServiceRegisterAttribute)service.attribute);
            var all = serviceCom.Concat(viewModelCom).Concat(viewCom);
            foreach (var (implType, attr) in all)
            {
                // Raises one loading-stage event per registered class, so the reported stage count
                // grows with the number of tagged types.
                FrameDataService.Instance.ChangeLoadingStage("Logic Service");
                if (attr.ParentType != null)
                {
                    services.TryAdd(new ServiceDescriptor(attr.ParentType, implType, attr.Lifetime));
                }
                else
                {
                    services.TryAdd(new ServiceDescriptor(implType, implType, attr.Lifetime));
                }
            }

            services.AddSingleton(FrameDataService.Instance);
            // Both interfaces forward to the container's single SteamVrOverlayService, which must
            // itself be registered or resolving them throws.
            services.AddSingleton<IOverlayPanelController>(sp => sp.GetRequiredService<SteamVrOverlayService>());
            services.AddSingleton<IOpenVrLifecycle>(sp => sp.GetRequiredService<SteamVrOverlayService>());
            // The ILogService implementation must also implement ILoggerProvider, or the cast
            // throws on resolve.
            services.AddSingleton<ILoggerProvider>(sp => (ILoggerProvider)sp.GetRequiredService<ILogService>());
            return services;
        }
    }
}
