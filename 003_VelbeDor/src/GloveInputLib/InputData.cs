using System.Runtime.InteropServices;

namespace GloveInputLib
{
    /// <summary>
    /// One hand's input as the driver's input pipe takes it: GloveInputLink.Write marshals the
    /// struct in this field order and sends its bytes. Bools are one byte each. Arrays left null
    /// (new InputData(), default) are sent as zeros.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct InputData
    {
        /// <summary>
        /// Thumb, index, middle, ring, pinky, four joints each from the base: 0 straight, 1 bent.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public float[] flexion;
        /// <summary>
        /// Per finger, 0 spread wide, 1 closed together.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] splay;
        /// <summary>
        /// -1..1, right and up positive.
        /// </summary>
        public float joyX;
        public float joyY;
        [MarshalAs(UnmanagedType.I1)]
        public bool joyButton;
        [MarshalAs(UnmanagedType.I1)]
        public bool trgButton;
        /// <summary>
        /// 0..1 between the trigger's two marks.
        /// </summary>
        public float trgValue;
        [MarshalAs(UnmanagedType.I1)]
        public bool aButton;
        [MarshalAs(UnmanagedType.I1)]
        public bool bButton;
        [MarshalAs(UnmanagedType.I1)]
        public bool grab;
        [MarshalAs(UnmanagedType.I1)]
        public bool pinch;
        [MarshalAs(UnmanagedType.I1)]
        public bool menu;
        [MarshalAs(UnmanagedType.I1)]
        public bool calibrate;
        [MarshalAs(UnmanagedType.I1)]
        public bool grabTouch;
        [MarshalAs(UnmanagedType.I1)]
        public bool trackpad_touch;
        /// <summary>
        /// Unix milliseconds, set by GloveInputLink.Write just before the bytes are sent.
        /// </summary>
        public long time;
    }
}
