/*
 * Supplies the port names that DeviceManager turns into devices.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZenroLiaLib
{
    public interface IDeviceEnumerator
    {
        Task<IEnumerable<string>> EnumerateDeviceAsync();
    }
}
