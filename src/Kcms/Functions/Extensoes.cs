using System.Globalization;

namespace Kcms.Functions
{
    public static class Extensoes
    {
        /// <summary>
        /// Os dígitos do texto com os últimos 'casas' como decimais, ex.: "00000000012345" com 2 casas dá 123,45;
        /// 0 quando não é número.
        /// </summary>
        public static decimal ToDecimalOrDefault(this string valor, int casas)
        {
            decimal res;
            if (!decimal.TryParse(valor, NumberStyles.None, CultureInfo.InvariantCulture, out res))
                return 0;
            for (int i = 0; i < casas; i++)
                res /= 10;
            return res;
        }
    }
}
