/*
 * Bundles a duration, frequency and amplitude as public float fields, all set by one constructor.
 */
namespace VR_Driver.libs
{
    public struct Output
    {
        public float duration;
        public float frequency;
        public float amplitude;

        public Output(float duration, float frequency, float amplitude)
        {
            this.duration = duration;
            this.frequency = frequency;
            this.amplitude = amplitude;
        }
    }
}
