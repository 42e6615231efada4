/*
 * Receiver kind reported by IDeviceManager; Unknown is 0, the enum's default value.
 */
namespace VelbeDor.Models
{
    public enum ReceiverType
    {
        Unknown = 0,
        OneToOne = 1,
        OneToTwo = 2
    }
}
