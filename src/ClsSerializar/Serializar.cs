using System.IO;
using System.Xml.Serialization;

namespace ClsSerializar
{
    public static class Serializar
    {
        /// <summary>Lê o objeto gravado em XML no arquivo.</summary>
        public static T LerXml<T>(string arquivo)
        {
            using (StreamReader leitor = new StreamReader(arquivo))
                return (T)new XmlSerializer(typeof(T)).Deserialize(leitor);
        }
    }
}
