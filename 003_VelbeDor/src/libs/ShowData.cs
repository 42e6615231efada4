/*
 * Struct laid out for native interop that groups display data for each hand: serial numbers,
 * offset, minimum, maximum and runtime values, angle values and version strings, plus a language
 * code and a min/max flag. The MarshalAs attributes fix how each field crosses the native
 * boundary.
 */
using System.Runtime.InteropServices;

namespace VelbeDor.libs
{
    public struct ShowData
    {
        public int language;

        public string LeftSerialNumber;
        public string RightSerialNumber;
        /// <summary>
        /// Marshalled as a one-byte boolean instead of the default four-byte Windows BOOL.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool min_max_flag;
        /// <summary>
        /// ByValArray places exactly 12 doubles inline in the struct instead of a pointer; the
        /// other double arrays use the same fixed size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public double[] left_offset_data;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public double[] right_offset_data;
        //最小值
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public double[] left_min_data;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public double[] right_min_data;
        //最大值
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public double[] left_max_data;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public double[] right_max_data;
        //实际值（显示值）
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public double[] left_runtime_data;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public double[] right_runtime_data;
        /// <summary>
        /// The angle arrays hold 31 floats each, unlike the 12-double value arrays.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 31)]
        public float[] left_angle_data;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 31)]
        public float[] right_angle_data;
        /// <summary>
        /// BStr marshals each version string as a COM BSTR pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string left_version;
        [MarshalAs(UnmanagedType.BStr)]
        public string right_version;
        [MarshalAs(UnmanagedType.BStr)]
        public string left_glove_version;
        [MarshalAs(UnmanagedType.BStr)]
        public string right_glove_version;
    }




}
