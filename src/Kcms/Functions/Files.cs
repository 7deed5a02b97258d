using System.IO;

namespace Kcms.Functions
{
    public static class Files
    {
        /// <summary>Grava o texto no arquivo, substituindo-o, e cria a pasta quando falta.</summary>
        public static void Write(string caminho, string texto)
        {
            string pasta = Path.GetDirectoryName(caminho);
            if (!string.IsNullOrEmpty(pasta))
                Directory.CreateDirectory(pasta);
            File.WriteAllText(caminho, texto);
        }
    }
}
