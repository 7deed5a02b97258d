using System;
using System.IO;

namespace Kcms.Log_Events
{
    /// <summary>
    /// Registro de eventos do driver, uma linha datada por evento no arquivo LogEvents.txt da pasta atual.
    /// </summary>
    public class LogEvents
    {
        const string Arquivo = "LogEvents.txt";

        public void Save(string mensagem)
        {
            File.AppendAllText(Arquivo, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + mensagem + Environment.NewLine);
        }

        public void Save(Exception ex)
        {
            Save(ex.Message + Environment.NewLine + ex.StackTrace);
        }

        public void Save(string mensagem, Exception ex)
        {
            Save(mensagem + ": " + ex.Message + Environment.NewLine + ex.StackTrace);
        }
    }
}
