/*
 * Central table of string constants used as keys for localized text, grouped by screen: main
 * window, menu, settings navigation, the overlay HUD menu, its spatial-position and calibration
 * popups, overlay status banners and hand-pose hints. Every value is spelled exactly like its
 * constant. Code refers to the identifier, while the string itself is the key being looked up.
 * Changing a string changes the key, but renaming only the constant does not.
 */
namespace ZenroLia.Common
{
    /// <summary>
    /// 语言资源键名集中定义。
    /// </summary>
    public static class LocKeys
    {
        // MainWindow
        public const string MainWindow_Title = "MainWindow_Title";
        public const string MainWindow_Welcome = "MainWindow_Welcome";
        public const string MainWindow_PlugAdapter = "MainWindow_PlugAdapter";

        // Menu
        public const string Menu_HandCapture = "Menu_HandCapture";
        public const string Menu_HandSettings = "Menu_HandSettings";
        /// <summary>
        /// Common_Controller, Common_DeviceManage and Common_GeneralSettings sit in the menu block
        /// but carry a Common_ prefix. The prefix is part of the key string, so it cannot become
        /// Menu_ without changing the key.
        /// </summary>
        public const string Common_Controller = "Common_Controller";
        public const string Common_DeviceManage = "Common_DeviceManage";
        public const string Common_GeneralSettings = "Common_GeneralSettings";
        public const string Menu_ConnectSteamVR = "Menu_ConnectSteamVR";
        public const string Menu_Help = "Menu_Help";
        public const string Menu_Exit = "Menu_Exit";

        // Settings window
        public const string Settings_Title = "Settings_Title";
        public const string Settings_Nav_Title = "Settings_Nav_Title";
        public const string Settings_Nav_ControllerSettings = "Settings_Nav_ControllerSettings";
        public const string Settings_Nav_Vibration = "Settings_Nav_Vibration";
        public const string Settings_Nav_SpatialPosition = "Settings_Nav_SpatialPosition";

        // Overlay HUD menu
        public const string Overlay_Menu_Title = "Overlay_Menu_Title";
        public const string Overlay_Menu_SpatialPosition = "Overlay_Menu_SpatialPosition";
        /// <summary>
        /// Enter and Exit are two separate keys for the same world-panel entry; which one is shown
        /// is decided by the calling code, not here.
        /// </summary>
        public const string Overlay_Menu_WorldPanel_Enter = "Overlay_Menu_WorldPanel_Enter";
        public const string Overlay_Menu_WorldPanel_Exit = "Overlay_Menu_WorldPanel_Exit";

        // Overlay spatial position popup
        public const string Overlay_Spatial_Title = "Overlay_Spatial_Title";
        public const string Overlay_Pose_LeftHand = "Overlay_Pose_LeftHand";
        public const string Overlay_Pose_RightHand = "Overlay_Pose_RightHand";
        /// <summary>
        /// Position and degree keys exist per hand, mirroring the per-hand Position and Degrees
        /// offset fields in VrPoseSettings.
        /// </summary>
        public const string Overlay_Pose_LeftOffsetPosition = "Overlay_Pose_LeftOffsetPosition";
        public const string Overlay_Pose_LeftOffsetDegrees = "Overlay_Pose_LeftOffsetDegrees";
        public const string Overlay_Pose_RightOffsetPosition = "Overlay_Pose_RightOffsetPosition";
        public const string Overlay_Pose_RightOffsetDegrees = "Overlay_Pose_RightOffsetDegrees";

        // Overlay calibration popup
        public const string Overlay_Calib_Button = "Overlay_Calib_Button";
        public const string Overlay_Calib_GetReady = "Overlay_Calib_GetReady";
        public const string Overlay_Calib_PoseHint = "Overlay_Calib_PoseHint";
        public const string Overlay_Calib_Hold = "Overlay_Calib_Hold";
        /// <summary>
        /// The six stage keys, Zeroing through Verifying, follow the names and order of the
        /// SpaceCalibrationStage members between Idle and Completed. Idle, Completed and Failed
        /// have no Stage_ key.
        /// </summary>
        public const string Overlay_Calib_Stage_Zeroing = "Overlay_Calib_Stage_Zeroing";
        public const string Overlay_Calib_Stage_Settling = "Overlay_Calib_Stage_Settling";
        public const string Overlay_Calib_Stage_Sampling = "Overlay_Calib_Stage_Sampling";
        public const string Overlay_Calib_Stage_Computing = "Overlay_Calib_Stage_Computing";
        public const string Overlay_Calib_Stage_Applying = "Overlay_Calib_Stage_Applying";
        public const string Overlay_Calib_Stage_Verifying = "Overlay_Calib_Stage_Verifying";
        public const string Overlay_Calib_Success = "Overlay_Calib_Success";
        public const string Overlay_Calib_Failed = "Overlay_Calib_Failed";
        public const string Overlay_Calib_NoController = "Overlay_Calib_NoController";
        /// <summary>
        /// Cancel and Canceled are distinct keys that differ only in their ending, so mixing them
        /// up shows the wrong text.
        /// </summary>
        public const string Overlay_Calib_Cancel = "Overlay_Calib_Cancel";
        public const string Overlay_Calib_Canceled = "Overlay_Calib_Canceled";
        public const string Overlay_Calib_Timeout = "Overlay_Calib_Timeout";

        // Overlay banner / status
        public const string Overlay_Status_Ready = "Overlay_Status_Ready";
        /// <summary>
        /// This key writes SteamVr while Menu_ConnectSteamVR writes SteamVR; keep each as written,
        /// since the string is the key.
        /// </summary>
        public const string Overlay_Status_WaitingSteamVr = "Overlay_Status_WaitingSteamVr";
        public const string Overlay_Status_InitFailed = "Overlay_Status_InitFailed";
        public const string Overlay_Status_RenderFailed = "Overlay_Status_RenderFailed";
        public const string Overlay_Status_NotConnected = "Overlay_Status_NotConnected";

        // HandPose control hints
        public const string HandPose_Hint_ClickToEdit = "HandPose_Hint_ClickToEdit";
        public const string HandPose_Info_Rotation = "HandPose_Info_Rotation";
        public const string HandPose_Info_Position = "HandPose_Info_Position";
    }
}
