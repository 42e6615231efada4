using Newtonsoft.Json;

namespace View
{
    /// <summary>
    /// Body of the driver-settings post (http://127.0.0.1:53060/udcap_settings):
    /// {"driver_UDCAP":{"priority_to_controller":..,"is_STReady":..}}, the same body
    /// ControllerWindow builds inline.
    /// </summary>
    public static class OSCData
    {
        public record ParamsTrue(bool priority_to_controller);

        public record ParamsFalse(bool is_STReady);

        public record Enable([property: JsonIgnore] ParamsTrue Priority, [property: JsonIgnore] ParamsFalse Stream)
        {
            public object driver_UDCAP => new { Priority.priority_to_controller, Stream.is_STReady };
        }
    }
}
