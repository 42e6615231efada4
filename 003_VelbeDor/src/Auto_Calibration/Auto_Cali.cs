/*
 * Rescales twelve readings so each channel's min maps to 0 and its max to fac; every array needs
 * at least twelve entries.
 */
namespace Auto_Calibration
{
    public class Auto_Cali
    {
        public static double[] AutoCali(double[] value, double[] min, double[] max, float fac)
        {
            double[] result = new double[12];

            for (int i = 0; i < 12; ++i)
            {
                // Empty or inverted ranges give 0 instead of dividing by zero or a negative span.
                if (max[i] <= min[i])
                {
                    result[i] = 0.0;
                    continue;
                }

                result[i] = (value[i] - min[i]) / (max[i] - min[i]) * fac;
            }

            return result;
        }
    }
}
