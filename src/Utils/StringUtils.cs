namespace Jaldetia.Configurator.Utils {
    public class StringUtils {
        /// <summary>
        /// Returns friendly string for an int representation of a version number
        /// </summary>
        /// <param name="ver"></param>
        /// <returns></returns>
        public static string GetFriendlyCodeVersion(decimal ver) {

            if (ver < 100) {
                return string.Empty;
            }

            decimal vs = decimal.Divide(ver, 100);

            decimal fs = decimal.Floor(vs);

            decimal major = fs * 100;

            decimal rest = ver - major;

            decimal minor = decimal.Floor(rest);

            // Digits past the hundredths are dropped, not rounded.
            decimal tiny = decimal.Floor((rest - minor) * 100);

            string ret = string.Format("{0}.{1}.{2}", fs, minor.ToString("00"), tiny.ToString("00"));

            return ret;
        }
    }
}
