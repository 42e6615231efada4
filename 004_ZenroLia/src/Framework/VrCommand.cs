/*
 * Outgoing device command: Type selects the action, and the factory and codec fill only the field
 * that goes with it.
 */
namespace ZenroLia.Framework
{
    public sealed class VrCommand
    {
        public int ProtocolVersion { get; set; } = 4;
        public VrCommandType Type { get; set; }
        public string Payload { get; set; } = string.Empty;
        public int PresetIndex { get; set; }
        public bool SkeletonOnly { get; set; }
        public VrControllerInputRequest? ControllerInput { get; set; }
    }
}
