/*
 * Immutable event payload that carries a calibration status and the time it was read; the
 * constructor sets both once.
 */
using VelbeDor.Models;
using static VelbeDor.Models.CalibrationDataModel;

namespace VelbeDor.Events
{
    public class CalibrationEventArgs
    {
        public CalibrationEventArgs(CalibrationStatus status, DateTime readTime)
        {
            Status = status;
            ReadTime = readTime;
        }

        public CalibrationStatus Status { get; }
        public DateTime ReadTime { get; }
    }
}
