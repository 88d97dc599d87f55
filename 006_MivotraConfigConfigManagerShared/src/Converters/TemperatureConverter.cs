/*
 * Converts Celsius to Fahrenheit rounded to a whole number, e.g. 37 gives 98.6, which rounds to
 * 99.
 */
namespace Mivotra.Config.ConfigManager.Shared.Converters
{
    using System;

    public static class TemperatureConverter
    {
        public static double CelsiusToFahrenheit(double celsius)
        {
            return Math.Round((celsius * 9 / 5) + 32);
        }
    }
}
