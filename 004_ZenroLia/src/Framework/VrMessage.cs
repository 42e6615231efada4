/*
 * Envelope with a Type name and an optional payload string; Type defaults to empty and Payload to
 * null.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZenroLia.Framework
{
    /// <summary>
    /// 设备端 ↔ 主窗口的快照/控制协议载体。
    /// </summary>
    public sealed class VrMessage
    {
        public string Type { get; set; } = string.Empty;
        public string? Payload { get; set; }
    }
}
