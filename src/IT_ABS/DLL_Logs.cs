using System.Collections.Generic;

namespace IT_ABS
{
    /// <summary>
    /// Mensagens de erro do driver, guardadas até que o programa de frente de caixa as leia.
    /// </summary>
    public class DLL_Logs
    {
        static List<string> Mensagens = new List<string>();

        public static void AddErro(string msg)
        {
            lock (Mensagens)
                Mensagens.Add(msg);
        }

        /// <summary>
        /// Devolve as mensagens guardadas desde a última chamada, uma por linha, e as apaga.
        /// </summary>
        public static string ITReturn()
        {
            lock (Mensagens)
            {
                string res = string.Join("\n", Mensagens);
                Mensagens.Clear();
                return res;
            }
        }
    }
}
