using System.Windows.Controls;

namespace ZenroLia.Framework.Service
{
    /// <summary>
    /// A navigable page: on leaving it gets the next page's GUID, on entering the previous page's GUID
    /// (null the first time).
    /// </summary>
    public interface INavigationCom
    {
        void Enter(string? previousGuid);
        void Exit(string nextGuid);
    }

    public interface INavigationService
    {
        void Init();
        void GoTo(string guid);
    }

    /// <summary>
    /// Navigation between the pages embedded in the overlay; pages go into the host given to AttachHost.
    /// </summary>
    public interface IOverlayNavigationService
    {
        void AttachHost(ContentControl host);
        void Init();
        void GoTo(string guid);
    }
}
