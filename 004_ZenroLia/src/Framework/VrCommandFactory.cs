/*
 * Builds one VrCommand per command type, setting Type and its single matching field. The other
 * fields keep their defaults: an empty Payload, PresetIndex 0, SkeletonOnly false and a null
 * ControllerInput.
 */
namespace ZenroLia.Framework
{
    public static class VrCommandFactory
    {
        public static VrCommand BuildCloseMenu()
        {
            return new VrCommand
            {
                Type = VrCommandType.CloseMenu
            };
        }

        /// <summary>
        /// The index is passed through unchanged.
        /// </summary>
        public static VrCommand BuildSetSpacePreset(int presetIndex)
        {
            return new VrCommand
            {
                Type = VrCommandType.SetSpacePreset,
                PresetIndex = presetIndex
            };
        }

        public static VrCommand BuildSetSkeletonOnly(bool enabled)
        {
            return new VrCommand
            {
                Type = VrCommandType.SetSkeletonOnly,
                SkeletonOnly = enabled
            };
        }

        /// <summary>
        /// Hand, buttons and hold time are copied as given into a new request object.
        /// </summary>
        public static VrCommand BuildInjectControllerInput(VrInputHand hand, VrControllerButtons buttons, int holdMs)
        {
            return new VrCommand
            {
                Type = VrCommandType.InjectControllerInput,
                ControllerInput = new VrControllerInputRequest
                {
                    Hand = hand,
                    Buttons = buttons,
                    HoldMs = holdMs
                }
            };
        }
    }
}
