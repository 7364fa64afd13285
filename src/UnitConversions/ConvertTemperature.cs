/*
 * Converts temperatures between kelvin and Celsius or Fahrenheit, with every Fahrenheit conversion
 * going through Celsius and the 273.15 offset.
 */
namespace Agilent.Cdf.Api.UnitConversions
{
    public static class ConvertTemperature
    {
        // 0 degrees Celsius is 273.15 K.
        private const double s_celsiusZeroInKelvin = 273.15;

        public static double CelsiusToKelvin(double celsius)
        {
            return celsius + s_celsiusZeroInKelvin;
        }

        public static double KelvinToCelsius(double kelvin)
        {
            return kelvin - s_celsiusZeroInKelvin;
        }

        /// <summary>
        /// Example: 212 F minus 32 is 180, times 5/9 is 100, plus 273.15 gives 373.15 K.
        /// </summary>
        public static double FahrenheitToKelvin(double fahrenheit)
        {
            // 32 F is 0 C, and one Fahrenheit degree is 5/9 of a Kelvin.
            return (fahrenheit - 32) * 5 / 9 + s_celsiusZeroInKelvin;
        }

        /// <summary>
        /// Example: 373.15 K minus 273.15 is 100, times 9/5 is 180, plus 32 gives 212 F.
        /// </summary>
        public static double KelvinToFahrenheit(double kelvin)
        {
            return (kelvin - s_celsiusZeroInKelvin) * 9 / 5 + 32;
        }
    }
}
