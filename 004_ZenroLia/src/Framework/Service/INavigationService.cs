using System.Windows.Controls;

namespace ZenroLia.Framework.Service
{
    /// <summary>
    /// 可导航页面：离开时得到下一页 GUID，进入时得到上一页 GUID（首次为 null）。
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
    /// Overlay 内嵌页面导航，页面放入 AttachHost 给出的宿主。
    /// </summary>
    public interface IOverlayNavigationService
    {
        void AttachHost(ContentControl host);
        void Init();
        void GoTo(string guid);
    }
}
