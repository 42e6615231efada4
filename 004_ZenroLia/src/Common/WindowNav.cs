/*
 * GUID strings identifying windows, a settings page and overlay HUD views.
 */
namespace ZenroLia.Common
{
    public static class GlobalWindowGuidConst
    {
        public const string MainWindowGuid = "2073490B-4EF4-473C-B7D9-584ECCE7B493";
        public const string SettingsWindowGuid = "B33BBAD7-D915-4290-849B-05B8283C6873";

        public const string VibrationFeedBackPageGuid = "92C5DAD3-9FE8-4AEF-8E4F-ACB1D0B74B24";
    }

    public static class GlobalOverlayGuidConst
    {
        // Overlay HUD 内嵌页面 GUID。
        public const string MenuViewGuid = "A1B2C3D4-1111-4ABC-9D0E-F1E2E3E4E5E6";
        public const string SpatialPositionViewGuid = "A1B2C3D4-2222-4ABC-9D0E-F1E2E3E4E5E6";
    }
}
