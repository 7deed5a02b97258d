using System;
using System.Globalization;
using System.Windows.Forms;

namespace Kcms.Class
{
    public enum enmCalcType { Arredondar }

    /// <summary>
    /// Conversões de valores no formato do programa (pt-BR).
    /// </summary>
    public static class ConvertValue
    {
        static readonly CultureInfo ptBR = new CultureInfo("pt-BR");

        /// <summary>O número inteiro do texto; 0 quando não é número.</summary>
        public static int ToInt(string valor)
        {
            int res;
            return int.TryParse(valor, NumberStyles.Integer, ptBR, out res) ? res : 0;
        }

        public static string ToString(string valor)
        {
            return valor ?? "";
        }

        /// <summary>O valor com duas casas decimais.</summary>
        public static string ToString(decimal valor)
        {
            return valor.ToString("0.00", ptBR);
        }

        /// <summary>O texto completado com espaços ou cortado no tamanho.</summary>
        public static string ToString(string valor, int tamanho)
        {
            return ToString(valor, tamanho, ' ', HorizontalAlignment.Left);
        }

        /// <summary>O texto cortado no tamanho, ou completado com o caractere do lado que o alinhamento deixa livre.</summary>
        public static string ToString(string valor, int tamanho, char caractere, HorizontalAlignment alinhamento)
        {
            valor = ToString(valor);
            if (valor.Length >= tamanho)
                return valor.Substring(0, tamanho);

            return alinhamento == HorizontalAlignment.Right ? valor.PadLeft(tamanho, caractere) : valor.PadRight(tamanho, caractere);
        }

        /// <summary>O valor do texto, com ',' como separador decimal; 0 quando não é número.</summary>
        public static decimal ToDecimal(string valor)
        {
            decimal res;
            return decimal.TryParse(valor, NumberStyles.Number, ptBR, out res) ? res : 0;
        }

        public static decimal ToDecimal(decimal valor, enmCalcType tipo, int casas)
        {
            return Math.Round(valor, casas, MidpointRounding.AwayFromZero);
        }

        /// <summary>A data do texto (pt-BR); DateTime.MinValue quando não é data.</summary>
        public static DateTime ToDateTime(string valor)
        {
            DateTime res;
            return DateTime.TryParse(valor, ptBR, DateTimeStyles.None, out res) ? res : DateTime.MinValue;
        }
    }
}
