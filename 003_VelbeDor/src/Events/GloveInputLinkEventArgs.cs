using GloveInputLib;
using VelbeDor.Models;
using static VelbeDor.Models.CalibrationDataModel;

namespace VelbeDor.Events
{
    /// <summary>
    /// Wraps one InputData sample; Status holds that sample itself.
    /// </summary>
    public class GloveInputLinkEventArgs
    {
        public GloveInputLinkEventArgs(InputData data)
        {
            Status = data;
        }

        public InputData Status { get; }
    }
}
