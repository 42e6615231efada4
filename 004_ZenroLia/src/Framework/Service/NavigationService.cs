/*
 * Singleton INavigationService over the base GUID map. Init must run before GoTo, which does not
 * load the map itself and ignores every GUID until the map is loaded.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace ZenroLia.Framework.Service
{
    [ServiceRegister(ParentType = typeof(INavigationService),Lifetime =ServiceLifetime.Singleton)]
    public class NavigationService : NavigationServiceBase, INavigationService
    {
        public NavigationService(IServiceProvider provider) : base(provider)
        {
        }

        public void Init()
        {
            LoadMap();
        }

        public void GoTo(string guid)
        {
            GoToInternal(guid);
        }
    }
}
