/*
 * Navigates the overlay HUD by putting the resolved UserControl into a host ContentControl. GoTo
 * does nothing until AttachHost has supplied the host, and it loads the GUID map on first use.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace ZenroLia.Framework.Service
{
    [ServiceRegister(ParentType = typeof(IOverlayNavigationService), Lifetime = ServiceLifetime.Singleton)]
    public class OverlayNavigationService : NavigationServiceBase, IOverlayNavigationService
    {
        private ContentControl? _host;

        public OverlayNavigationService(IServiceProvider provider) : base(provider)
        {
        }

        public void AttachHost(ContentControl host)
        {
            _host = host;
        }

        public void Init()
        {
            LoadMap();
        }

        public void GoTo(string guid)
        {
            if (_host is null)
                return;

            LoadMap();
            GoToInternal(guid);
        }

        /// <summary>
        /// Targets that are not UserControls are rejected before the current page exits.
        /// </summary>
        protected override bool IsValidTarget(INavigationCom target)
            => target is UserControl;

        protected override void OnSwitched(INavigationCom target, string guid)
        {
            // Non-null here because OnSwitched is reached only through GoTo, which returns early
            // when no host is attached.
            _host!.Content = (UserControl)target;
        }
    }
}
