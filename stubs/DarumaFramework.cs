// STAND-IN: a plain replacement for the printer framework (a Windows DLL that drives a fiscal printer,
// ECF, on a serial port) and for the printer itself, so that IT_DRFR can run here. It holds only the
// members IT_DRFR calls and keeps the printer's state in memory for the life of the process; every
// answer is computed from that state and the calls received. Settings come from DarumaFramework.xml in
// the current folder, printed documents are appended to Bobina.txt. See ../../shared/ecf-standin.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

public static class DarumaFramework
{
    class Item
    {
        public int Tot;          // index in Dia of the totalizer the item falls in
        public bool Iss;
        public decimal Total;
        public bool Cancelado;
    }

    class Documento
    {
        public int Tipo;         // 1 fiscal coupon, 2 non-fiscal receipt, 3 card slip, 4 managerial report
        public int Coo;
        public int Fase;         // 0 registering, 1 totalized, 2 paid
        public string Data;      // movement day ddMMyyyy
        public string Consumidor = "";   // the consumer's document, as the NFP file keeps it
        public string Identificacao = "";  // the consumer as printed: document, name and address
        public List<Item> Itens = new List<Item>();
        public List<KeyValuePair<string, decimal>> Pagamentos = new List<KeyValuePair<string, decimal>>();
        public decimal Desconto, Acrescimo, Pago;
        public bool Cancelado;
        public decimal Subtotal { get { return Itens.Where(i => !i.Cancelado).Sum(i => i.Total); } }
        public decimal Total { get { return Subtotal - Desconto + Acrescimo; } }
        public decimal Troco { get { return Math.Max(0, Pago - Total); } }
        public bool Iss { get { return Itens.Any(i => !i.Cancelado) && Itens.All(i => i.Cancelado || i.Iss); } }
    }

    // Day totals, in the order of the Z record from offset 44, 14 digits each: 0-5 discounts, cancellations
    // and increases (ICMS, ISSQN); 6-21 the rate slots; 22-33 F1 F2 I1 I2 N1 N2 FS1 FS2 IS1 IS2 NS1 NS2;
    // 34-53 the non-fiscal totalizers; 54-56 non-fiscal discounts, cancellations and increases.
    const int DescICMS = 0, CancICMS = 2, AcresICMS = 4, Slot = 6, NaoTrib = 22, CNF = 34, DescCNF = 54, CancCNF = 55, AcresCNF = 56;
    static decimal[] Dia = new decimal[57];

    static XElement Config;
    static List<string> Aliquotas, Meios, TotalizadoresNF, Relatorios;
    static Documento Aberto, UltimoCupom, UltimoCNF;
    static List<Documento> Cupons = new List<Documento>();
    static List<string> MemoriaFiscal = new List<string>();
    static int UltimoErro, Coo, Ccf, Gnf, Cdc, Grg, CfCancelados, Descontos, Crz, Cro = 1, CooPrimeiro;
    static decimal GT, GTInicial, UltimoItem;
    static string DataMov;
    static bool Gaveta;

    #region settings

    static XElement Chave(string caminho, bool criar)
    {
        if (Config == null)
        {
            Config = XDocument.Load("DarumaFramework.xml").Root;
            Func<string, List<string>> lista = k => Config.Element("EQUIPAMENTO").Element(k).Value.Split(';').ToList();
            Aliquotas = lista("Aliquotas");
            Meios = lista("MeiosPagamento");
            TotalizadoresNF = lista("TotalizadoresNaoFiscais");
            Relatorios = lista("RelatoriosGerenciais");
            Directory.CreateDirectory("C:/daruma");
        }
        XElement e = Config;
        foreach (string nome in caminho.Split('\\'))
        {
            if (e.Element(nome) == null && !criar)
                return null;
            if (e.Element(nome) == null)
                e.Add(new XElement(nome));
            e = e.Element(nome);
        }
        return e;
    }

    static string Valor(string caminho) { return Chave(caminho, true).Value; }

    /// <summary>
    /// Both ignore their argument and only report success in this stub, while in the Daruma
    /// framework they select the settings mode and the product that later calls address.
    /// </summary>
    public static int eDefinirModoRegistro_Daruma(string modo) { return Ok(); }
    public static int eDefinirProduto_Daruma(string produto) { return Ok(); }

    public static int regAlterarValor_Daruma(string caminho, string valor)
    {
        Chave(caminho, true).Value = valor;
        return Ok();
    }

    public static int regAlteraValorChave_DarumaFramework(string produto, string chave, string valor)
    {
        return regAlterarValor_Daruma(produto + "\\" + chave, valor);
    }

    public static int regRetornaValorChave_DarumaFramework(string produto, string chave, ref string valor)
    {
        XElement e = Chave(produto + "\\" + chave, false);
        if (e == null)
            return Codigo(-4);
        valor = e.Value;
        return Ok();
    }

    #endregion

    #region helpers

    /// <summary>The printer answers only on the port it is on.</summary>
    static bool Responde() { return Valor("ECF\\PortaSerial") == Valor("EQUIPAMENTO\\Porta"); }

    static int Ok() { UltimoErro = 0; return 1; }
    static int Erro(int numero) { UltimoErro = numero; return 0; }
    static int Codigo(int codigo) { UltimoErro = 0; return codigo; }
    /// <summary>78..81: a document of that kind is open; 82..85: none of that kind is open.</summary>
    static int ErroAberto() { return Erro(77 + Aberto.Tipo); }
    static bool DocumentoAberto(int tipo) { return Aberto != null && Aberto.Tipo == tipo; }

    static decimal Num(string valor)
    {
        decimal res;
        decimal.TryParse((valor ?? "").Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out res);
        return res;
    }

    static decimal Trunca(decimal valor) { return Math.Truncate(valor * 100) / 100; }
    static string Z(decimal valor, int largura) { return ((long)Math.Round(valor * 100)).ToString().PadLeft(largura, '0'); }
    static string N(long valor, int largura) { return valor.ToString().PadLeft(largura, '0'); }
    static string Moeda(decimal valor) { return valor.ToString("0.00", new CultureInfo("pt-BR")); }
    /// <summary>A printed line: the label, then the value right-aligned in 40 columns.</summary>
    static string Linha(string rotulo, decimal valor) { return rotulo.PadRight(28) + Moeda(valor).PadLeft(12); }
    static bool Igual(string a, string b) { return string.Equals(a.Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase); }
    static int Indice(List<string> nomes, string nome) { return nomes.FindIndex(n => Igual(n, nome)); }

    static void Imprime(params string[] linhas)
    {
        File.AppendAllText("Bobina.txt", string.Join(Environment.NewLine, linhas) + Environment.NewLine);
    }

    /// <summary>Starts a document: new COO, the drawer closes, the movement day starts when none is open.</summary>
    static Documento Novo(int tipo, string titulo)
    {
        Coo++;
        Gaveta = false;
        if (DataMov == null)
        {
            DataMov = DateTime.Now.ToString("ddMMyyyy");
            CooPrimeiro = Coo;
        }
        Imprime("----------------------------------------", "COO:" + N(Coo, 6) + "  " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"), titulo);
        return new Documento { Tipo = tipo, Coo = Coo, Data = DataMov };
    }

    /// <summary>Discount or increase ("D$", "A$", "D%", "A%") on a value; the discount may not pass it.</summary>
    static bool Ajuste(string tipo, string valor, decimal sobre, out decimal desconto, out decimal acrescimo)
    {
        tipo = (tipo ?? "").Trim().ToUpper();
        decimal v = Num(valor);
        if (tipo.EndsWith("%"))
            v = Trunca(sobre * v / 100);
        desconto = tipo.StartsWith("D") ? v : 0;
        acrescimo = tipo.StartsWith("A") ? v : 0;
        return desconto <= sobre;
    }

    static int Pagar(string forma, string valor, int indice)
    {
        decimal v = Num(valor);
        if (indice < 0)
            return Codigo(-24);
        if (Aberto.Fase != 1)
            return Erro(Aberto.Fase == 0 ? 114 : 119);
        if (v <= 0)
            return Erro(77);
        Aberto.Pagamentos.Add(new KeyValuePair<string, decimal>(Meios[indice], v));
        Aberto.Pago += v;
        if (Aberto.Pago >= Aberto.Total)
            Aberto.Fase = 2;
        Imprime(Linha(Meios[indice], v));
        return Ok();
    }

    static int Totalizar(string tipo, string valor)
    {
        decimal desconto, acrescimo;
        if (Aberto.Fase != 0)
            return Erro(87);
        if (!Aberto.Itens.Any(i => !i.Cancelado))
            return Erro(94);
        if (!Ajuste(tipo, valor, Aberto.Subtotal, out desconto, out acrescimo))
            return Erro(117);
        Aberto.Desconto = desconto;
        Aberto.Acrescimo = acrescimo;
        if (desconto > 0)
            Descontos++;
        Aberto.Fase = 1;
        Imprime(Linha("SUBTOTAL", Aberto.Subtotal));
        if (desconto + acrescimo > 0)
            Imprime(Linha(desconto > 0 ? "DESCONTO" : "ACRESCIMO", desconto + acrescimo));
        Imprime(Linha("TOTAL R$", Aberto.Total));
        return Ok();
    }

    static void Encerrar(string mensagem)
    {
        Imprime(Linha("TROCO", Aberto.Troco));
        if (!string.IsNullOrEmpty(mensagem))
            Imprime(mensagem.TrimEnd('\n').Split('\n'));
        Aberto = null;
    }

    /// <summary>Adds a closed (or cancelled while open) fiscal coupon to the grand total and the day.</summary>
    static void Lancar(Documento c)
    {
        foreach (Item i in c.Itens)
        {
            GT += i.Total;
            Dia[i.Cancelado ? CancICMS + (i.Iss ? 1 : 0) : i.Tot] += i.Total;
        }
        GT += c.Acrescimo;
        Dia[DescICMS + (c.Iss ? 1 : 0)] += c.Desconto;
        Dia[AcresICMS + (c.Iss ? 1 : 0)] += c.Acrescimo;
    }

    /// <summary>A fiscal coupon's sales leave their totalizers for the day's cancellations.</summary>
    static void Estornar(Documento c)
    {
        foreach (Item i in c.Itens.Where(i => !i.Cancelado))
        {
            Dia[i.Tot] -= i.Total;
            Dia[CancICMS + (i.Iss ? 1 : 0)] += i.Total;
        }
        Dia[CancICMS + (c.Iss ? 1 : 0)] += c.Acrescimo - c.Desconto;
        CfCancelados++;
        Cupons.Remove(c);
    }

    /// <summary>Adds (sinal 1) or takes back (sinal -1) a non-fiscal receipt's values to the day.</summary>
    static void LancarCNF(Documento d, int sinal)
    {
        foreach (Item i in d.Itens.Where(i => !i.Cancelado))
            Dia[i.Tot] += sinal * i.Total;
        Dia[DescCNF] += sinal * d.Desconto;
        Dia[AcresCNF] += sinal * d.Acrescimo;
    }

    /// <summary>16 rate slots of 5 characters: the type digit for ICMS and ISSQN, then the rate.</summary>
    static string Slots(string icms, string issqn, string vazio)
    {
        StringBuilder s = new StringBuilder();
        for (int i = 0; i < 16; i++)
            s.Append(i >= Aliquotas.Count ? vazio : (Aliquotas[i].StartsWith("S") ? issqn : icms) + Aliquotas[i].Substring(1, 4));
        return s.ToString();
    }

    static string Registro()
    {
        StringBuilder s = new StringBuilder(DataMov + Z(GT, 18) + Z(GTInicial, 18));
        foreach (decimal v in Dia)
            s.Append(Z(v, 14));
        s.Append(Slots("1", "2", "00000") + N(Crz, 4) + N(Cro, 4) + "0000" + N(Coo, 6));
        foreach (int c in new[] { Gnf, Ccf, CfCancelados, Grg, Cdc, 0 })
            s.Append(N(c, 6));
        return s.Append(new string('0', 28 + 160)).ToString();
    }

    static string[] Resumo(string registro, bool porAliquota)
    {
        List<string> l = new List<string>();
        Func<int, int, decimal> valor = (pos, tam) => decimal.Parse(registro.Substring(pos, tam)) / 100;
        l.Add("DATA DO MOVIMENTO".PadRight(28) + registro.Substring(0, 2) + "/" + registro.Substring(2, 2) + "/" + registro.Substring(4, 4));
        l.Add("CRZ " + registro.Substring(922, 4) + "  CRO " + registro.Substring(926, 4) + "  COO " + registro.Substring(934, 6));
        l.Add(Linha("GT FINAL", valor(8, 18)));
        l.Add(Linha("VENDA BRUTA", valor(8, 18) - valor(26, 18)));
        string[] nomes = { "DESCONTO ICMS", "DESCONTO ISSQN", "CANCELAMENTO ICMS", "CANCELAMENTO ISSQN", "ACRESCIMO ICMS", "ACRESCIMO ISSQN" };
        for (int i = 0; i < 6; i++)
            l.Add(Linha(nomes[i], valor(44 + 14 * i, 14)));
        if (porAliquota)
        {
            for (int i = 0; i < Aliquotas.Count; i++)
                l.Add(Linha(Aliquotas[i], valor(128 + 14 * i, 14)));
            string[] nt = { "F1", "F2", "I1", "I2", "N1", "N2", "FS1", "FS2", "IS1", "IS2", "NS1", "NS2" };
            for (int i = 0; i < 12; i++)
                l.Add(Linha(nt[i], valor(352 + 14 * i, 14)));
            for (int i = 0; i < TotalizadoresNF.Count; i++)
                l.Add(Linha(TotalizadoresNF[i].ToUpper(), valor(520 + 14 * i, 14)));
        }
        return l.ToArray();
    }

    /// <summary>The fiscal memory's reductions in a range of dates (ddMMyy) or of Z counters.</summary>
    static string[] LeituraMF(string de, string ate)
    {
        bool completa = Valor("ECF\\LMFCompleta") == "1";
        bool porData = de.Trim().Length == 6;
        List<string> l = new List<string> { "LEITURA DA MEMORIA FISCAL " + (completa ? "COMPLETA" : "SIMPLIFICADA"), "DE " + de + " ATE " + ate };
        foreach (string r in MemoriaFiscal)
        {
            decimal posicao = porData ? DateTime.ParseExact(r.Substring(0, 8), "ddMMyyyy", null).Ticks : int.Parse(r.Substring(922, 4));
            Func<string, decimal> limite = v => porData ? DateTime.ParseExact(v.Trim(), "ddMMyy", null).Ticks : Num(v);
            if (posicao >= limite(de) && posicao <= limite(ate))
                l.AddRange(Resumo(r, completa));
        }
        return l.ToArray();
    }

    #endregion

    #region status and information

    public static int rVerificarImpressoraLigada_ECF_Daruma()
    {
        return Responde() ? Ok() : Codigo(-6);
    }

    /// <summary>
    /// aviso is always 0 in this stub, whereas the framework passes back the printer's warning
    /// code; erro is whatever the last Ok, Erro or Codigo call stored.
    /// </summary>
    public static int rStatusUltimoCmdInt_ECF_Daruma(ref int erro, ref int aviso)
    {
        erro = UltimoErro;
        aviso = 0;
        return 1;
    }

    /// <summary>
    /// The framework reads these status digits from the printer. This stub builds them from its
    /// in-memory open-document and drawer state, with some bits fixed.
    /// </summary>
    public static int rStatusImpressora_ECF_Daruma(StringBuilder status)
    {
        if (!Responde())
            return Codigo(-6);
        int[] d = new int[15];
        d[1] = (DocumentoAberto(1) ? 2 : 0) | (DocumentoAberto(2) ? 4 : 0) | (DocumentoAberto(4) ? 8 : 0);
        d[2] = 1 | 8;
        d[4] = (Aberto != null ? 1 : 0) | 2 | 4;
        d[5] = (DocumentoAberto(3) ? 1 : 0) | (Gaveta ? 8 : 0);
        status.Length = 0;
        for (int i = 1; i <= 14; i++)
            status.Append(d[i].ToString("X"));
        status.Append("00");
        return Ok();
    }

    public static int rRetornarInformacao_ECF_Daruma(string indice, ref string valor)
    {
        if (!Responde())
            return Codigo(-6);
        Documento cupom = DocumentoAberto(1) ? Aberto : UltimoCupom;
        switch (indice)
        {
            case "1": valor = Z(GT, 18); break;
            case "23": valor = N(Gnf, 3); break;
            case "24": valor = N(Cdc, 4); break;
            case "26": valor = N(Coo, 6); break;
            case "27": valor = N(CooPrimeiro, 6); break;
            case "28": valor = N(CfCancelados, 6); break;
            case "30": valor = N(Descontos, 6); break;
            case "33": valor = N(Grg, 6); break;
            case "44": valor = N(Crz, 4); break;
            case "45": valor = N(Cro, 4); break;
            case "47": valor = Z(cupom == null ? 0 : cupom.Total, 12); break;
            case "57": valor = Aberto == null ? "0" : Aberto.Tipo.ToString(); break;
            case "59": valor = Z(UltimoItem, 11); break;
            case "63": valor = Z(UltimoCupom == null ? 0 : UltimoCupom.Troco, 13); break;
            case "70": valor = DataMov == null ? "000000" : DataMov.Remove(4, 2); break;
            case "77": valor = Valor("EQUIPAMENTO\\Moeda").PadRight(20); break;
            case "78": valor = Valor("EQUIPAMENTO\\NumeroFabricacao").PadRight(20); break;
            case "83": valor = Valor("EQUIPAMENTO\\VersaoSB"); break;
            case "85": valor = Valor("EQUIPAMENTO\\DataHoraSB"); break;
            case "107": valor = Valor("EQUIPAMENTO\\NumeroECF"); break;
            case "125": valor = Slots("0", "1", "     "); break;
            case "140": valor = MemoriaFiscal.Count == 0 ? new string('0', 1164) : MemoriaFiscal.Last(); break;
            default: return Codigo(-2);
        }
        return Ok();
    }

    /// <summary>
    /// Date and time come from this computer's clock in this stub, unlike the framework, which
    /// reads them from the printer.
    /// </summary>
    public static int rDataHoraImpressora_ECF_Daruma(ref string data, ref string hora)
    {
        if (!Responde())
            return Codigo(-6);
        data = DateTime.Now.ToString("ddMMyyyy");
        hora = DateTime.Now.ToString("HHmmss");
        return Ok();
    }

    public static int rLerMeiosPagto_ECF_Daruma(StringBuilder meios)
    {
        if (!Responde())
            return Codigo(-6);
        meios.Length = 0;
        meios.Append(string.Join(";", Meios));
        return Ok();
    }

    public static int rLerCNF_ECF_Daruma(ref string totalizadores)
    {
        if (!Responde())
            return Codigo(-6);
        totalizadores = string.Join(";", TotalizadoresNF);
        return Ok();
    }

    public static int rLerRG_ECF_Daruma(ref string relatorios)
    {
        if (!Responde())
            return Codigo(-6);
        relatorios = string.Join(Valor("ECF\\CaracterSeparador"), Relatorios);
        return Ok();
    }

    public static int confCadastrar_ECF_Daruma(string tipo, string nome, string separador)
    {
        if (!Responde())
            return Codigo(-6);
        if (tipo != "RG")
            return Codigo(-2);
        if (Indice(Relatorios, nome) >= 0)
            return Erro(153);
        Relatorios.Add(nome.Trim());
        return Ok();
    }

    public static int eAbrirGaveta_ECF_Daruma()
    {
        if (!Responde())
            return Codigo(-6);
        Gaveta = true;
        return Ok();
    }

    #endregion

    #region fiscal coupon

    public static int iCFAbrirPadrao_ECF_Daruma()
    {
        if (!Responde())
            return Codigo(-6);
        if (Aberto != null)
            return ErroAberto();
        Ccf++;
        UltimoItem = 0;
        Aberto = Novo(1, "CUPOM FISCAL  CCF:" + N(Ccf, 6));
        return Ok();
    }

    public static int iCFIdentificarConsumidor_ECF_Daruma(string nome, string endereco, string documento)
    {
        if (!Responde())
            return Codigo(-6);
        if (!DocumentoAberto(1))
            return Erro(82);
        Identificar(documento, nome, endereco);
        return Ok();
    }

    public static int iCFVender_ECF_Daruma(string aliquota, string quantidade, string valorUnitario, string tipoDesconto, string valorDesconto, string codigo, string unidade, string descricao)
    {
        if (!Responde())
            return Codigo(-6);
        if (!DocumentoAberto(1))
            return Erro(82);
        if (Aberto.Fase != 0)
            return Erro(87);
        aliquota = aliquota ?? "";
        int tot = Array.IndexOf(new[] { "F1", "F2", "I1", "I2", "N1", "N2", "FF", "II", "NN" }, aliquota);
        if (tot >= 0)
            tot = NaoTrib + (tot < 6 ? tot : (tot - 6) * 2);
        else if (aliquota.Length == 5 && "IS".Contains(aliquota[0]))
        {
            tot = Aliquotas.IndexOf((aliquota[0] == 'I' ? "T" : "S") + aliquota.Substring(1));
            if (tot < 0)
                return Codigo(-3);
            tot += Slot;
        }
        else
            return Codigo(-3);
        decimal qtde = Num(quantidade), vu = Num(valorUnitario), desconto, acrescimo;
        if (qtde <= 0 || vu <= 0)
            return Erro(93);
        decimal bruto = Trunca(qtde * vu);
        if (!Ajuste(tipoDesconto, valorDesconto, bruto, out desconto, out acrescimo))
            return Erro(117);
        if (desconto > 0)
            Descontos++;
        Item item = new Item { Tot = tot, Iss = aliquota[0] == 'S', Total = bruto - desconto + acrescimo };
        Aberto.Itens.Add(item);
        UltimoItem = item.Total;
        Imprime(N(Aberto.Itens.Count, 3) + " " + codigo + " " + descricao, qtde + " " + unidade + " x " + Moeda(vu) + " " + aliquota + Moeda(item.Total).PadLeft(14));
        return Ok();
    }

    static int CancelarItem(int numero)
    {
        if (!DocumentoAberto(1))
            return Erro(82);
        if (Aberto.Fase != 0)
            return Erro(87);
        if (numero < 1 || numero > Aberto.Itens.Count)
            return Erro(94);
        if (Aberto.Itens[numero - 1].Cancelado)
            return Erro(97);
        Aberto.Itens[numero - 1].Cancelado = true;
        Imprime("CANCELADO ITEM " + N(numero, 3) + Moeda(-Aberto.Itens[numero - 1].Total).PadLeft(26));
        return Ok();
    }

    public static int iCFCancelarItem_ECF_Daruma(string numero)
    {
        if (!Responde())
            return Codigo(-6);
        return CancelarItem((int)Num(numero));
    }

    public static int iCFCancelarUltimoItem_ECF_Daruma()
    {
        if (!Responde())
            return Codigo(-6);
        return CancelarItem(DocumentoAberto(1) ? Aberto.Itens.Count : 0);
    }

    public static int iCFTotalizarCupom_ECF_Daruma(string tipo, string valor)
    {
        if (!Responde())
            return Codigo(-6);
        return DocumentoAberto(1) ? Totalizar(tipo, valor) : Erro(82);
    }

    public static int iCFEfetuarPagamento_ECF_Daruma(string forma, string valor, string mensagem)
    {
        if (!Responde())
            return Codigo(-6);
        return DocumentoAberto(1) ? Pagar(forma, valor, Indice(Meios, forma)) : Erro(82);
    }

    public static int iCFEncerrar_ECF_Daruma(string cupomAdicional, string mensagem)
    {
        if (!Responde())
            return Codigo(-6);
        if (!DocumentoAberto(1))
            return Erro(82);
        if (Aberto.Fase != 2)
            return Erro(120);
        if (!string.IsNullOrEmpty(Aberto.Consumidor))
            Imprime(Aberto.Identificacao);
        Lancar(Aberto);
        Cupons.Add(Aberto);
        UltimoCupom = Aberto;
        Encerrar(mensagem);
        return Ok();
    }

    public static int iCFCancelar_ECF_Daruma()
    {
        if (!Responde())
            return Codigo(-6);
        if (DocumentoAberto(1))
        {
            Lancar(Aberto);
            Estornar(Aberto);
            UltimoCupom = Aberto;
            Aberto = null;
        }
        else if (Aberto != null)
            return ErroAberto();
        else if (UltimoCupom != null && UltimoCupom.Coo == Coo && !UltimoCupom.Cancelado)
        {
            Estornar(UltimoCupom);
            Novo(0, "CANCELAMENTO DO CUPOM FISCAL COO:" + N(UltimoCupom.Coo, 6));
        }
        else
            return Erro(122);
        UltimoCupom.Cancelado = true;
        Imprime("CUPOM FISCAL CANCELADO", Linha("TOTAL R$", UltimoCupom.Total));
        return Ok();
    }

    #endregion

    #region non-fiscal receipt

    public static int iCNFAbrir_ECF_Daruma(string documento, string nome, string endereco)
    {
        if (!Responde())
            return Codigo(-6);
        if (Aberto != null)
            return ErroAberto();
        Aberto = Novo(2, "COMPROVANTE NAO-FISCAL");
        Identificar(documento, nome, endereco);
        if (!string.IsNullOrEmpty(documento))
            Imprime(Aberto.Identificacao);
        return Ok();
    }

    static void Identificar(string documento, string nome, string endereco)
    {
        Aberto.Consumidor = documento;
        Aberto.Identificacao = "CONSUMIDOR: " + documento + " " + nome + " " + endereco;
    }

    public static int iCNFAbrirPadrao_ECF_Daruma()
    {
        return iCNFAbrir_ECF_Daruma("", "", "");
    }

    public static int iCNFReceber_ECF_Daruma(string indice, string valor, string tipo, string valorAjuste)
    {
        if (!Responde())
            return Codigo(-6);
        if (!DocumentoAberto(2))
            return Erro(83);
        int i = (int)Num(indice) - 1;
        decimal v = Num(valor), desconto, acrescimo;
        if (i < 0 || i >= TotalizadoresNF.Count)
            return Codigo(-25);
        if (Aberto.Fase != 0)
            return Erro(87);
        if (v <= 0)
            return Erro(77);
        if (!Ajuste(tipo, valorAjuste, v, out desconto, out acrescimo))
            return Erro(117);
        Aberto.Itens.Add(new Item { Tot = CNF + i, Total = v - desconto + acrescimo });
        Imprime(Linha(TotalizadoresNF[i].ToUpper(), v - desconto + acrescimo));
        return Ok();
    }

    public static int iCNFReceberSemDesc_ECF_Daruma(string indice, string valor)
    {
        return iCNFReceber_ECF_Daruma(indice, valor, "D$", "0");
    }

    public static int iCNFTotalizarComprovante_ECF_Daruma(string tipo, string valor)
    {
        if (!Responde())
            return Codigo(-6);
        return DocumentoAberto(2) ? Totalizar(tipo, valor) : Erro(83);
    }

    /// <summary>The payment form by name or by its 1-based index.</summary>
    public static int iCNFEfetuarPagamento_ECF_Daruma(string forma, string valor, string mensagem)
    {
        if (!Responde())
            return Codigo(-6);
        if (!DocumentoAberto(2))
            return Erro(83);
        int indice;
        return Pagar(forma, valor, int.TryParse(forma, out indice) ? (indice >= 1 && indice <= Meios.Count ? indice - 1 : -1) : Indice(Meios, forma));
    }

    public static int iCNFEncerrar_ECF_Daruma(string mensagem = "")
    {
        if (!Responde())
            return Codigo(-6);
        if (!DocumentoAberto(2))
            return Erro(83);
        if (Aberto.Fase != 2)
            return Erro(120);
        LancarCNF(Aberto, 1);
        Gnf++;
        UltimoCNF = Aberto;
        Encerrar(mensagem);
        return Ok();
    }

    public static int iCNFCancelar_ECF_Daruma()
    {
        if (!Responde())
            return Codigo(-6);
        if (DocumentoAberto(2))
        {
            UltimoCNF = Aberto;
            Aberto = null;
        }
        else if (Aberto != null)
            return ErroAberto();
        else if (UltimoCNF != null && UltimoCNF.Coo == Coo && !UltimoCNF.Cancelado)
        {
            LancarCNF(UltimoCNF, -1);
            Novo(0, "CANCELAMENTO DO COMPROVANTE NAO-FISCAL COO:" + N(UltimoCNF.Coo, 6));
        }
        else
            return Erro(122);
        UltimoCNF.Cancelado = true;
        Dia[CancCNF] += UltimoCNF.Total;
        Imprime("COMPROVANTE NAO-FISCAL CANCELADO", Linha("TOTAL R$", UltimoCNF.Total));
        return Ok();
    }

    /// <summary>A whole non-fiscal receipt on the totalizer of that name, paid in the first payment form.</summary>
    static int Operacao(string totalizador, string valor, string mensagem)
    {
        if (!Responde())
            return Codigo(-6);
        if (Aberto != null)
            return ErroAberto();
        int i = Indice(TotalizadoresNF, totalizador);
        if (i < 0)
            return Codigo(-25);
        if (Num(valor) <= 0)
            return Erro(77);
        iCNFAbrirPadrao_ECF_Daruma();
        iCNFReceberSemDesc_ECF_Daruma((i + 1).ToString(), valor);
        iCNFTotalizarComprovante_ECF_Daruma("D$", "0");
        iCNFEfetuarPagamento_ECF_Daruma("1", valor, "");
        return iCNFEncerrar_ECF_Daruma(mensagem);
    }

    public static int iSangria_ECF_Daruma(string valor, string mensagem) { return Operacao("Sangria", valor, mensagem); }
    public static int iSuprimento_ECF_Daruma(string valor, string mensagem) { return Operacao("Suprimento", valor, mensagem); }

    #endregion

    #region card slip and managerial report

    public static int iCCDAbrirSimplificado_ECF_Daruma(string forma, string parcelas, string coo, string valor)
    {
        if (!Responde())
            return Codigo(-6);
        if (Aberto != null)
            return ErroAberto();
        if (UltimoCupom == null || UltimoCupom.Cancelado || UltimoCupom.Coo != (int)Num(coo)
            || !UltimoCupom.Pagamentos.Any(p => Igual(p.Key, forma) && p.Value >= Num(valor)))
            return Erro(137);
        Aberto = Novo(3, "COMPROVANTE CREDITO OU DEBITO");
        Imprime("COO DO CUPOM: " + N(UltimoCupom.Coo, 6) + "  " + forma.Trim() + " " + Moeda(Num(valor)) + "  PARCELAS: " + parcelas);
        return Ok();
    }

    public static int iCCDImprimirTexto_ECF_Daruma(string texto)
    {
        if (!Responde())
            return Codigo(-6);
        if (!DocumentoAberto(3))
            return Erro(84);
        for (int i = 0; i < texto.Length; i += 48)
            Imprime(texto.Substring(i, Math.Min(48, texto.Length - i)).TrimEnd());
        return Ok();
    }

    public static int iCCDFechar_ECF_Daruma()
    {
        if (!Responde())
            return Codigo(-6);
        if (!DocumentoAberto(3))
            return Erro(84);
        Cdc++;
        Aberto = null;
        return Ok();
    }

    public static int iRGAbrir_ECF_Daruma(string nome)
    {
        if (!Responde())
            return Codigo(-6);
        if (Aberto != null)
            return ErroAberto();
        int i = Indice(Relatorios, nome);
        if (i < 0)
            return Erro(129);
        Aberto = Novo(4, "RELATORIO GERENCIAL: " + Relatorios[i]);
        return Ok();
    }

    public static int iRGAbrirPadrao_ECF_Daruma()
    {
        return Responde() ? iRGAbrir_ECF_Daruma(Relatorios[0]) : Codigo(-6);
    }

    public static int iRGImprimirTexto_ECF_Daruma(string texto)
    {
        if (!Responde())
            return Codigo(-6);
        if (!DocumentoAberto(4))
            return Erro(85);
        Imprime(texto);
        return Ok();
    }

    public static int iRGFechar_ECF_Daruma()
    {
        if (!Responde())
            return Codigo(-6);
        if (!DocumentoAberto(4))
            return Erro(85);
        Grg++;
        Aberto = null;
        return Ok();
    }

    #endregion

    #region readings

    public static int iLeituraX_ECF_Daruma()
    {
        if (!Responde())
            return Codigo(-6);
        if (Aberto != null)
            return ErroAberto();
        Novo(0, "LEITURA X");
        Imprime(Resumo(Registro(), true));
        return Ok();
    }

    public static int iReducaoZ_ECF_Daruma(string data, string hora)
    {
        if (!Responde())
            return Codigo(-6);
        if (Aberto != null)
            return ErroAberto();
        if (data != DateTime.Now.ToString("ddMMyy"))
            return Erro(67);
        Novo(0, "REDUCAO Z");
        Crz++;
        MemoriaFiscal.Add(Registro());
        Imprime(Resumo(MemoriaFiscal.Last(), true));
        GTInicial = GT;
        Dia = new decimal[57];
        DataMov = null;
        CooPrimeiro = 0;
        return Ok();
    }

    public static int iMFLerSerial_ECF_Daruma(string de, string ate)
    {
        if (!Responde())
            return Codigo(-6);
        string pasta = Valor("START\\LocalArquivosRelatorios");
        Directory.CreateDirectory(pasta);
        File.WriteAllLines(pasta + "RETORNO.TXT", LeituraMF(de, ate));
        return Ok();
    }

    public static int iMFLer_ECF_Daruma(string de, string ate)
    {
        if (!Responde())
            return Codigo(-6);
        if (Aberto != null)
            return ErroAberto();
        Novo(0, "");
        Imprime(LeituraMF(de, ate));
        return Ok();
    }

    /// <summary>The NFP file: one line per fiscal coupon of the movement days de..ate (ddMMyyyy); the only DR file left in DARUMA.</summary>
    public static int rGerarRelatorio_ECF_Daruma(string relatorio, string tipo, string de, string ate)
    {
        if (!Responde())
            return Codigo(-6);
        DateTime inicio = DateTime.ParseExact(de, "ddMMyyyy", null), fim = DateTime.ParseExact(ate, "ddMMyyyy", null);
        Directory.CreateDirectory("DARUMA");
        foreach (string anterior in Directory.GetFiles("DARUMA", "DR*"))
            File.Delete(anterior);
        File.WriteAllLines(Path.Combine("DARUMA", "DR" + relatorio + "_" + de + "_" + ate + ".txt"),
            Cupons.Where(c => DateTime.ParseExact(c.Data, "ddMMyyyy", null) >= inicio && DateTime.ParseExact(c.Data, "ddMMyyyy", null) <= fim)
                  .Select(c => N(c.Coo, 6) + ";" + c.Data + ";" + Moeda(c.Total) + ";" + c.Consumidor));
        return Ok();
    }

    #endregion
}
