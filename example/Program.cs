// Example host: it does the part of the point-of-sale program that loads the driver and drives it, no
// more. Each line of standard input is a public method of the driver and its arguments, separated by
// ';' (e.g. KCMS_VenderItem;001;Arroz 5kg;TA;2;UN;3,50;0), or a public field of the driver (Bits, Cfg,
// Nfp, Consumidor), or field.member;value to set one of its values (Cfg.InfoSup;texto). Numbers are pt-BR,
// dates dd/MM/yyyy, enums by member name, a List<string> is items separated by '|'; a ref argument starts
// from its value when it converts, an out argument takes any placeholder. A line starting with '#' is a comment.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using IT_ABS;

class Program
{
    static void Main()
    {
        Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("pt-BR");
        Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

        DLL_IMP ecf = new IT_DRFR.IT_DRFR();
        // Sample key made for this example only: it signs the fiscal memory readings written to a file.
        ecf.Cfg.ArqChaveEAD = "chave_ead_exemplo.xml";

        Console.WriteLine("Campos da NFP:");
        foreach (DLL_IMP.ItemNfp item in ecf.Nfp.Itens)
            Console.WriteLine("  " + item.Descricao + ": " + item.Valor);

        string linha;
        while ((linha = Console.ReadLine()) != null)
        {
            linha = linha.Trim();
            if (linha == "" || linha.StartsWith("#"))
                continue;
            Console.WriteLine("> " + linha);
            try
            {
                Executa(ecf, linha.Split(';'));
            }
            catch (Exception ex)
            {
                Console.WriteLine("  não executado: " + (ex is TargetInvocationException ? ex.InnerException : ex).Message);
            }
        }
    }

    static void Executa(DLL_IMP ecf, string[] partes)
    {
        string nome = partes[0].Trim();
        string[] argumentos = partes.Skip(1).ToArray();

        FieldInfo campo = ecf.GetType().GetField(nome);
        if (campo != null && argumentos.Length == 0)
        {
            Console.WriteLine("  " + Texto(campo.GetValue(ecf)));
            return;
        }
        string[] membro = nome.Split('.');
        campo = ecf.GetType().GetField(membro[0]);
        if (campo != null && membro.Length == 2 && argumentos.Length == 1)
        {
            object valor = campo.GetValue(ecf);
            FieldInfo item = valor.GetType().GetField(membro[1]);
            item.SetValue(valor, Converte(argumentos[0].Trim(), item.FieldType));
            return;
        }

        // The overload is the one with that many parameters whose arguments all convert, those with fewer
        // string parameters tried first.
        MethodInfo metodo = null;
        ParameterInfo[] parametros = null;
        object[] valores = null;
        string erro = "nenhum método ou campo público '" + nome + "' com " + argumentos.Length + " argumento(s)";
        foreach (MethodInfo candidato in ecf.GetType().GetMethods().Where(m => m.Name == nome && m.GetParameters().Length == argumentos.Length)
                                                     .OrderBy(m => m.GetParameters().Count(p => p.ParameterType == typeof(string))))
        {
            parametros = candidato.GetParameters();
            valores = new object[parametros.Length];
            try
            {
                for (int i = 0; i < parametros.Length; i++)
                {
                    Type tipo = parametros[i].ParameterType;
                    erro = "o argumento " + parametros[i].Name + " não aceita '" + argumentos[i].Trim() + "' (" + tipo.Name.TrimEnd('&') + ")";
                    if (tipo.IsByRef)
                        valores[i] = Inicial(argumentos[i].Trim(), tipo.GetElementType(), parametros[i].IsOut);
                    else
                        valores[i] = Converte(argumentos[i].Trim(), tipo);
                }
                metodo = candidato;
                break;
            }
            catch (Exception) { }
        }
        if (metodo == null)
            throw new ArgumentException(erro);

        object retorno = metodo.Invoke(ecf, valores);
        if (metodo.ReturnType != typeof(void))
            Console.WriteLine("  retorno: " + Texto(retorno));
        for (int i = 0; i < parametros.Length; i++)
            if (parametros[i].ParameterType.IsByRef)
                Console.WriteLine("  " + parametros[i].Name + ": " + Texto(valores[i]));

        string mensagens = DLL_Logs.ITReturn();
        if (mensagens != "")
            Console.WriteLine("  mensagens: " + mensagens.TrimEnd('\n').Replace("\n", "\n             "));
    }

    static object Inicial(string texto, Type tipo, bool saida)
    {
        try
        {
            if (!saida)
                return Converte(texto, tipo);
        }
        catch (Exception) { }
        return tipo == typeof(string) ? "" : Activator.CreateInstance(tipo);
    }

    static object Converte(string texto, Type tipo)
    {
        if (tipo.IsEnum)
            return Enum.Parse(tipo, texto);
        if (tipo == typeof(DateTime))
            return DateTime.ParseExact(texto, "dd/MM/yyyy", CultureInfo.CurrentCulture);
        if (tipo == typeof(List<string>))
            return texto.Split('|').ToList();
        return Convert.ChangeType(texto, tipo, CultureInfo.CurrentCulture);
    }

    static string Texto(object valor)
    {
        if (valor == null)
            return "(nulo)";
        if (valor is string || valor is DateTime || valor is decimal || valor.GetType().IsPrimitive || valor.GetType().IsEnum)
            return Convert.ToString(valor, CultureInfo.CurrentCulture);
        if (valor is int[,])
        {
            int[,] bits = (int[,])valor;
            return string.Join(" ", Enumerable.Range(0, bits.GetLength(0)).Select(i => i + ":" + bits[i, 0] + bits[i, 1] + bits[i, 2] + bits[i, 3]));
        }
        if (valor is IEnumerable)
            return "[" + string.Join("; ", ((IEnumerable)valor).Cast<object>().Select(Texto)) + "]";
        return "{" + string.Join(", ", valor.GetType().GetFields().Select(f => f.Name + "=" + Texto(f.GetValue(valor)))) + "}";
    }
}
