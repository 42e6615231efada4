/*
 * Static helpers. One forces the process default culture to the invariant culture by writing
 * private CultureInfo fields through reflection. The others turn firmware version strings into
 * Version values, format those values for display and compare two strings. CompareFirmwareVersion
 * parses both inputs with NormalizeFirmwareVersion, so all three version helpers share its
 * accepted format.
 */
using System.Globalization;
using System.Reflection;

namespace VelbeDor.libs
{
    public class Utility
    {
        public static void LoadSetting()
        {
            SetDefaultCulture(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes the default culture and the default UI culture into private static fields by
        /// name. The two field-name pairs are tried in separate try blocks, so a missing first pair
        /// does not stop the second attempt, and any reflection failure is swallowed. Because the
        /// fields are static, the culture passed as the target is ignored.
        /// </summary>
        private static void SetDefaultCulture(CultureInfo culture)
        {
            Type type = typeof(CultureInfo);
            try
            {
                type.InvokeMember("s_userDefaultCulture",
                    BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static,
                    null, culture, new object[] { culture });

                type.InvokeMember("s_userDefaultUICulture",
                    BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static,
                    null, culture, new object[] { culture });
            }
            catch
            {
                // 第一个反射尝试失败时静默处理
            }

            try
            {
                type.InvokeMember("m_userDefaultCulture",
                    BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static,
                    null, culture, new object[] { culture });

                type.InvokeMember("m_userDefaultUICulture",
                    BindingFlags.SetField | BindingFlags.NonPublic | BindingFlags.Static,
                    null, culture, new object[] { culture });
            }
            catch
            {
                // 第二个反射尝试失败时静默处理
            }
        }

        /// <summary>
        /// 将固件版本号解析为可比较的 Version 类型。
        /// 允许输入：X.X.X 或 X.X.X.X，忽略前置 V/v。
        /// 默认无效返回 null。
        /// </summary>
        public static Version NormalizeFirmwareVersion(string versionStr)
        {
            if (string.IsNullOrWhiteSpace(versionStr))
                return null;

            string raw = versionStr.Trim();
            // Removes only one leading V or v: "V1.2.3" becomes "1.2.3", while "vv1.2.3" leaves
            // "v1.2.3", which then fails to parse.
            if (raw.StartsWith("V", StringComparison.OrdinalIgnoreCase))
            {
                raw = raw.Substring(1);
            }

            // StringSplitOptions.None keeps empty segments, so "1..2" yields an empty part that
            // makes TryParse fail and returns null.
            string[] parts = raw.Split(new[] { '.' }, StringSplitOptions.None);
            if (parts.Length != 3 && parts.Length != 4)
                return null;

            int[] nums = new int[4];
            for (int i = 0; i < parts.Length; i++)
            {
                // NumberStyles.None accepts digits only, so "+2", " 2" and "-1" all return null.
                if (!int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out nums[i]))
                    return null;

                if (nums[i] < 0)
                    return null;
            }

            if (parts.Length == 3)
                nums[3] = 0;

            // For example, "V1.4.2" becomes Version(1, 4, 2, 0), because the fourth slot stays 0
            // for three-part input.
            return new Version(nums[0], nums[1], nums[2], nums[3]);
        }

        /// <summary>
        /// 将 Version 转为显示字符串，保留 X.X.X-betaY 风格。
        /// </summary>
        public static string FormatFirmwareVersion(Version version)
        {
            if (version == null)
                return string.Empty;

            string basic = $"{version.Major}.{version.Minor}.{version.Build}";
            // A revision above 0 is shown as a beta suffix: Version(1, 4, 2, 3) gives
            // "1.4.2-beta3". A revision of 0, or -1 for a three-part Version, gives "1.4.2".
            if (version.Revision > 0)
                return $"{basic}-beta{version.Revision}";

            return basic;
        }

        /// <summary>
        /// 版本比较：若一方无效则返回 -1/1，双方都无效返回 0。
        /// </summary>
        public static int CompareFirmwareVersion(string versionA, string versionB)
        {
            Version va = NormalizeFirmwareVersion(versionA);
            Version vb = NormalizeFirmwareVersion(versionB);

            // An invalid string sorts below a valid one: ("abc", "1.0.0") returns -1, and ("abc",
            // "") returns 0.
            if (va == null && vb == null) return 0;
            if (va == null) return -1;
            if (vb == null) return 1;

            return va.CompareTo(vb);
        }
    }
}
