/*
 * Turns VrPoseSettings into snake_case JSON and wraps it in a SetSpaceValues command.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZenroLia.Framework
{
    public static class VrSpaceSettingsCodec
    {
        /// <summary>
        /// One shared options instance is used, since System.Text.Json caches type metadata per
        /// options object.
        /// </summary>
        private static readonly JsonSerializerOptions PayloadOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower
        };

        public static string Serialize(VrPoseSettings pose)
        {
            return JsonSerializer.Serialize(pose, PayloadOptions);
        }

        /// <summary>
        /// Only Type and Payload are set; the other command fields keep their defaults.
        /// </summary>
        public static VrCommand BuildSetValuesCommand(VrPoseSettings pose)
        {
            return new VrCommand
            {
                Type = VrCommandType.SetSpaceValues,
                Payload = Serialize(pose)
            };
        }
    }
}
