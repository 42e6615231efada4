using GloveInputLib;
using VelbeDor.Models;
using static VelbeDor.Models.CalibrationDataModel;

namespace VelbeDor.Events
{
    /// <summary>
    /// Wraps one InputData sample; Input holds that sample itself.
    /// </summary>
    public class GloveInputLinkEventArgs
    {
        public GloveInputLinkEventArgs(InputData data)
        {
            Input = data;
        }

        public InputData Input { get; }
    }
}
