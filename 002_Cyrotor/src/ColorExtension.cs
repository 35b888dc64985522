using UnityEngine;

    public static class ColorExtension
    {
        /// <summary>
        /// Gets the hex string color representation of a Unity Color.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns>the unity hex color</returns>
        public static string GetAgeCompatibleColorCode(this Color color, bool includeSharp = false)
        {
            return string.Format(includeSharp ? "#{0:X2}{1:X2}{2:X2}#" : "{0:X2}{1:X2}{2:X2}", (int)(color.r * 255), (int)(color.g * 255), (int)(color.b * 255));
        }
    }
