/*
 * Drives a fiscal printer through DarumaFramework calls and implements the DLL_IMP operations for
 * coupons, non-fiscal receipts, reports, reductions and status reads. Every native return code
 * goes through ReturnDaruma and retornoImpressora. They turn 1 into true and otherwise log a
 * message through ExibeErro and DLL_Logs. KCMS_AbrirPorta writes the registry keys and checks that
 * the printer answers; only then does it fill AliquotasProgramadas, which ConvertAliquota and
 * KCMS_VenderItem read. A sale runs KCMS_AbrirCupom, KCMS_VenderItem, KCMS_TotalizarCupom,
 * KCMS_PagandoCupom and KCMS_FecharCupom, and KCMS_EmitirDocVinculado later searches the payments
 * kept in Var.UltimoCupom for a card payment. KCMS_MapaResumo, KCMS_retornaTotalizadoresUltimaRZ
 * and the grand-total readers cut the fixed-width reply of information index 140 at the same
 * offsets.
 */
using IT_ABS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using ClsSerializar;
using System.IO;
using System.Windows.Forms;
using Kcms.Functions;
using Kcms.Log_Events;

namespace IT_DRFR
{
    public class IT_DRFR : DLL_IMP
    {

        #region "Variaveis"
        /// <summary>
        /// Filled only by addTotalizador and replaced by a new list each time
        /// KCMS_retornaTotalizadoresUltimaRZ starts, so one read never mixes its entries with those
        /// of an earlier read.
        /// </summary>
        List<stcTotalizador> Totalizadores = new List<stcTotalizador>();
        //NÃO ALTERAR ORDEM!!!
        string[] AliquotasProgramadas = new string[16];
        /// <summary>
        /// Receives the notes about second attempts, the exceptions caught in the LMF readings and
        /// the failed date parse of the reduction Z map; the other error texts go through ExibeErro
        /// instead.
        /// </summary>
        Kcms.Log_Events.LogEvents Log = new Kcms.Log_Events.LogEvents();

        /// <summary>
        /// Payment record of the coupon in progress. FormaPGTO and Valor are parallel lists: entry
        /// k of one belongs to entry k of the other, and KCMS_PagandoCupom appends to both
        /// together.
        /// </summary>
        private struct _UltimoCupom
        {
            /// <summary>
            /// Set from the printer's coupon number by KCMS_AbrirCupom and KCMS_LerValor.
            /// KCMS_EmitirDocVinculado overwrites it with the caller's number before sending it as
            /// COO.
            /// </summary>
            public int NrCupom;
            /// <summary>
            /// Holds program payment codes, the ones ConvertFormaPGTO names (1 to 5);
            /// KCMS_EmitirDocVinculado searches it from the end for code 4.
            /// </summary>
            public List<int> FormaPGTO;
            /// <summary>
            /// Amounts in the same order as FormaPGTO, read by the index that LastIndexOf finds
            /// there.
            /// </summary>
            public List<decimal> Valor;
        }

        private struct _Var
        {
            /// <summary>
            /// True from a successful iCCDAbrirSimplificado until a successful iCCDFechar.
            /// KCMS_EmitirRelatGerencial closes the linked document first while this is true, and
            /// KCMS_AbrirCupom resets it to false.
            /// </summary>
            public bool VinculadoAberto;
            public _UltimoCupom UltimoCupom;
        }

        #endregion

        #region "Variaveis Globais"
        /// <summary>
        /// _Var is a struct stored in this field, so writes such as Var.UltimoCupom.NrCupom = ...
        /// change the field in place. Copying Var or Var.UltimoCupom into a local first would send
        /// those writes to the copy and leave the field unchanged.
        /// </summary>
        private _Var Var;
        DLL_Logs MSG;
        #endregion

        #region "Construtores/Destrutores"

        /// <summary>
        /// Creates the payment lists before any coupon is opened, so KCMS_PagandoCupom and
        /// KCMS_EmitirDocVinculado never meet null lists even if KCMS_AbrirCupom has not run yet.
        /// Then it adds the twelve Nfp field labels in a fixed order before CarregaDadosNfp runs.
        /// </summary>
        public IT_DRFR()
        {
            Var.UltimoCupom.FormaPGTO = new List<int>();
            Var.UltimoCupom.Valor = new List<decimal>();
            MSG = new DLL_Logs();
            //Nfp
            Nfp.Itens.Clear();
            Nfp.AddItem("Município");
            Nfp.AddItem("Fax");
            Nfp.AddItem("Cod. convênio");
            Nfp.AddItem("Cod. natureza");
            Nfp.AddItem("Cod. finalidade");
            Nfp.AddItem("Cod. logradouro");
            Nfp.AddItem("Número");
            Nfp.AddItem("Complemento");
            Nfp.AddItem("Bairro");
            Nfp.AddItem("Cep");
            Nfp.AddItem("Nome contato");
            Nfp.AddItem("Telefone");
            CarregaDadosNfp();
        }

        #endregion

        #region "Conversoes"

        /// <summary>
        /// Turns a program payment code into the name sent to the printer. res is set to "Dinheiro"
        /// before the switch, so any code outside 1 to 5, such as 0 or 9, also yields "Dinheiro".
        /// KCMS_EmitirDocVinculado relies on code 4 giving "Cartao".
        /// </summary>
        string ConvertFormaPGTO(int CodFormaPGTO)
        {
            string res = "";
            try
            {
                res = "Dinheiro";
                switch (CodFormaPGTO)
                {
                    case 1: res = "Dinheiro"; break;
                    case 2: res = "Ticket"; break;
                    case 3: res = "Cheque"; break;
                    case 4: res = "Cartao"; break;
                    case 5: res = "Outros"; break;
                }
            }
            catch { ExibeErro("Erro ao converter Forma de Pagamento"); }

            return res;
        }

        /// <summary>
        /// Returns the 1-based position of a payment form in the list the printer reports. The
        /// default is 5. If any entry contains "outros", the position of the first such entry
        /// replaces it; if any entry contains formaPagto, that position replaces it again, so a
        /// direct match wins. Example: for "Dinheiro,Cartao,Outros", "cartao" gives 2 and "pix"
        /// gives 3. With no match and no Outros entry the result stays 5.
        /// </summary>
        int ConvertFormaPGTOToID(string formaPagto)
        {
            int res = 0;
            // Lower-cased before the try, so a null name throws NullReferenceException out to the
            // caller instead of being logged here. Matching is by substring, so "cart" also finds
            // "Cartao". An empty name matches every entry and resolves to the first one when that
            // entry is not empty.
            formaPagto = formaPagto.ToLower();

            try
            {
                res = 5;

                StringBuilder byt_FormaPagto = new StringBuilder(300);
                // The StringBuilder is the buffer the call fills, and 300 is its starting
                // capacity; the list text is taken from it right after.
                DarumaFramework.rLerMeiosPagto_ECF_Daruma(byt_FormaPagto);

                string listaFormaPagto = byt_FormaPagto.ToString();
                string[] arrayFormaPagto = new string[0];

                //Confere se a separação de itens é por vírgula ou por ponto e vírgula.
                if (listaFormaPagto.Contains(","))
                    arrayFormaPagto = listaFormaPagto.Split(',');
                else
                    arrayFormaPagto = listaFormaPagto.Split(';');

                // formaOutros only tells whether an Outros entry exists. The loop below finds that
                // entry's index, which FirstOrDefault cannot give.
                string formaOutros = arrayFormaPagto.FirstOrDefault(tot => tot.ToLower().Contains("outros"));
                // Each entry is lower-cased before the comparison, and formaPagto was lower-cased
                // above, so the search ignores case on both sides.
                string formaPagtoTratada = arrayFormaPagto.FirstOrDefault(tot => tot.ToLower().Contains(formaPagto));

                //Caso exista a forma de Pagto "Outros".
                if (!string.IsNullOrEmpty(formaOutros))
                {
                    // Finds the first entry containing "outros" and stores its 1-based position.
                    // Empty entries, such as the one after a trailing separator, are skipped.
                    for (int i = 0; i < arrayFormaPagto.Length; i++)
                    {
                        string tot = arrayFormaPagto[i];
                        if (!string.IsNullOrEmpty(tot))
                        {
                            tot = tot.ToLower();
                            if (tot.Contains("outros"))
                            {
                                res = i + 1;
                                break;
                            }
                        }
                    }
                }
                //Caso a forma de Pagto (Formatada) for diferente de vazio.
                if (!string.IsNullOrEmpty(formaPagtoTratada))
                {
                    // Runs after the Outros loop so that a real match overwrites the Outros
                    // fallback. The break keeps the first matching entry when several contain the
                    // name.
                    for (int i = 0; i < arrayFormaPagto.Length; i++)
                    {
                        string tot = arrayFormaPagto[i];
                        if (!string.IsNullOrEmpty(tot))
                        {
                            tot = tot.ToLower();
                            if (tot.Contains(formaPagto))
                            {
                                res = i + 1;
                                break;
                            }
                        }
                    }
                }
            }
            catch { ExibeErro("Erro ao converter Forma de Pagamento"); }



            return res;
        }

        /// <summary>
        /// Loads the rate table into AliquotasProgramadas as 16 entries of 5 characters each. If
        /// the call fails or throws, RegQueryValue keeps its 80 spaces, every type character is a
        /// space, and all 16 slots become empty strings.
        /// </summary>
        private void populaMatrizAliquotas()
        {
            bool resultado = false;
            int i = 0;
            // The 80 spaces size the buffer to 16 × 5 characters. If the call returns a shorter
            // string, Substring in the loop throws and nothing here catches it; KCMS_AbrirPorta's
            // catch then logs the failure and returns false.
            string RegQueryValue = new string(' ', 80);

            try
            {
                resultado = ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("125", ref RegQueryValue));
            }
            catch (Exception ex)
            {
                ExibeErro("Erro ao retornar informações referentes a alíquota");
            }
            for (i = 0; i < AliquotasProgramadas.Length; i++)
            {
                // Entry i spans characters 5i to 5i+4: the first is the type character and the
                // other four the rate. Example: entry "11800" gives t "1" and aliquota "1800",
                // stored as "S1800"; entry "01200" is stored as "I1200".
                string str = RegQueryValue.Substring(i * 5, 5);
                string t = str.Substring(0, 1);
                string aliquota = str.Substring(1);
                if (t == "0")
                {
                    t = "I";
                }
                else if (t == "1")
                {
                    t = "S";
                }
                else
                {
                    // Setting both parts to null makes the concatenation below yield "", because
                    // C# treats null operands of string + as empty. KCMS_VenderItem tests for ""
                    // to reject an unprogrammed slot.
                    t = null;
                    aliquota = null;
                }
                AliquotasProgramadas[i] = t + aliquota;
            }
        }

        /// <summary>
        /// No bounds check. ConvertAliquota and KCMS_VenderItem pass only 0 to 15, the array's
        /// range; any other index throws IndexOutOfRangeException.
        /// </summary>
        private string RetornaValorAliquota(int numAliquota)
        {
            return AliquotasProgramadas[numAliquota];
        }

        /// <summary>
        /// Maps a rate code to the text iCFVender_ECF_Daruma receives. TA to TP read slots 0 to 15,
        /// so "TC" with slot 2 holding "S0500" returns "S0500". The single letters I, N and F are
        /// doubled to II, NN and FF, while I1, I2, N1, N2, F1, F2 and every unknown code pass
        /// through as given. Matching is case-sensitive, which is why KCMS_VenderItem upper-cases
        /// first.
        /// </summary>
        string ConvertAliquota(string Tipo)
        {
            string res = "";
            try
            {
                switch (Tipo)
                {
                    case "TA": res = RetornaValorAliquota(0); break;
                    case "TB": res = RetornaValorAliquota(1); break;
                    case "TC": res = RetornaValorAliquota(2); break;
                    case "TD": res = RetornaValorAliquota(3); break;
                    case "TE": res = RetornaValorAliquota(4); break;
                    case "TF": res = RetornaValorAliquota(5); break;
                    case "TG": res = RetornaValorAliquota(6); break;
                    case "TH": res = RetornaValorAliquota(7); break;
                    case "TI": res = RetornaValorAliquota(8); break;
                    case "TJ": res = RetornaValorAliquota(9); break;
                    case "TK": res = RetornaValorAliquota(10); break;
                    case "TL": res = RetornaValorAliquota(11); break;
                    case "TM": res = RetornaValorAliquota(12); break;
                    case "TN": res = RetornaValorAliquota(13); break;
                    case "TO": res = RetornaValorAliquota(14); break;
                    case "TP": res = RetornaValorAliquota(15); break;
                    case "I": res = "II"; break;
                    case "I1": res = "I1"; break;
                    case "I2": res = "I2"; break;
                    case "N": res = "NN"; break;
                    case "N1": res = "N1"; break;
                    case "N2": res = "N2"; break;
                    case "F": res = "FF"; break;
                    case "F1": res = "F1"; break;
                    case "F2": res = "F2"; break;
                    default: res = Tipo; break;
                }
            }
            catch { ExibeErro("Erro ao converter Aliquota"); }
            return res;
        }
        #endregion

        #region "Auxiliares"

        /// <summary>
        /// Returns ReturnDaruma's verdict on the printer-on check. An exception from the native
        /// call is logged and the result stays false.
        /// </summary>
        bool VerificaImpressoraLigada()
        {
            bool resultado = false;

            try
            {
                resultado = ReturnDaruma("rVerificarImpressoraLigada_ECF_Daruma", DarumaFramework.rVerificarImpressoraLigada_ECF_Daruma());
            }
            catch (Exception ex)
            {
                ExibeErro("Erro ao verificar o Estado da Impressora.");
            }


            return resultado;
        }

        /// <summary>
        /// With startsAtZero false, start is 1-based. With sliceDoador, doador keeps what follows
        /// the part handed to receptor.
        /// </summary>
        public void slice(ref string doador, ref string receptor, int start, int length, bool startsAtZero, bool sliceDoador)
        {
            // Turns a 1-based start into a 0-based one. Example: doador "ABCDEFG", start 1, length
            // 3, startsAtZero false and sliceDoador true give receptor "ABC" and doador "DEFG".
            // KCMS_MapaResumo calls this repeatedly with start 1, so each call takes the next
            // field off the front.
            if (!startsAtZero)
                start--;
            receptor = doador.Substring(start, length);
            // doador keeps only the text from start + length to the end, so when start is past the
            // first character the characters before start are dropped as well. A range that runs
            // past the string throws ArgumentOutOfRangeException.
            if (sliceDoador)
                doador = doador.Substring(start + length, doador.Length - start - length);
        }

        /// <summary>
        /// Returns the LocalArquivosRelatorios value of the START section as the raw 90-character
        /// buffer, whether or not the read succeeded. The LMF methods trim it and remove '\0'
        /// before appending RETORNO.TXT; getPathRegistro passes it on untouched.
        /// </summary>
        private string RetornaLocalArquivos()
        {
            bool resultado = false;
            string strArg = new string(' ', 90);

            try
            {
                resultado = ReturnDaruma("regRetornaValorChave_DarumaFramework", DarumaFramework.regRetornaValorChave_DarumaFramework("START", "LocalArquivosRelatorios", ref strArg));
            }
            catch (Exception ex)
            {
                ExibeErro("Exceção ao retornar valor da chave 'LocalArquivosRelatorios' do DarumaFramework.xml");
            }

            return strArg;
        }

        /// <summary>
        /// Writes tipoImpressao to the LMFCompleta key of the ECF section, but only when
        /// DarumaFramework.xml exists in the current working directory; otherwise nothing changes
        /// and true is returned. The LMF methods pass "1" or "0" and ignore the result. An
        /// exception is logged and rethrown, and the callers invoke this outside their try blocks,
        /// so it also leaves KCMS_EmitirLMFC or KCMS_EmitirLMFS.
        /// </summary>
        private bool tipoImpressaoLMF(string tipoImpressao)
        {
            string caminhoXML = "DarumaFramework.xml";
            bool resultado = true;
            if (File.Exists(caminhoXML))
            {
                try
                {
                    // resultado starts at true, so &= here gives the same result as assigning the
                    // call's verdict.
                    resultado &= ReturnDaruma("regAlterarValor_Daruma", DarumaFramework.regAlteraValorChave_DarumaFramework("ECF", "LMFCompleta", tipoImpressao));
                }
                catch (Exception ex)
                {
                    ExibeErro("Erro ao alterar tipo de impressão LMFS/LMFC");
                    throw ex;
                }
            }
            return resultado;
        }

        /// <summary>
        /// Only shortens: text longer than Tamanho is cut and shorter text comes back unchanged,
        /// never padded. Example: ("ABCDEFG", 3) gives "ABC". A null Texto throws
        /// NullReferenceException; callers with a try turn it into a logged error, while callers
        /// without one, such as KCMS_PagarRecebimentoNaoFiscal, pass it on.
        /// </summary>
        private string SetTamanho(string Texto, int Tamanho)
        {
            if (Texto.Length > Tamanho)
                Texto = Texto.Substring(0, Tamanho);

            return Texto;
        }

        /// <summary>
        /// Logs a text for the printer status code that retornoImpressora reads after a failed
        /// command. Codes 1 to 199, 301 to 305 and 400 to 403 have their own texts. Any other
        /// value, such as 250, falls to the default, which repeats the text of code 72. Every text
        /// starts with "Erro " and the number.
        /// </summary>
        private void TrataNumeroErro(int erroNum)
        {
            try
            {
                switch (erroNum)
                {
                    case 1: ExibeErro("Erro " + erroNum + " => Emissor de Cupom Fiscal com falha mecânica"); break;
                    case 2: ExibeErro("Erro " + erroNum + " => Memória Fiscal não conectada"); break;
                    case 3: ExibeErro("Erro " + erroNum + " => Memória de Fita-Detalhe não conectada"); break;
                    case 4: ExibeErro("Erro " + erroNum + " => Memória de Fita-Detalhe esgotada"); break;
                    case 5: ExibeErro("Erro " + erroNum + " => Erro na comunicação com a Memória Fiscal"); break;
                    case 6: ExibeErro("Erro " + erroNum + " => Erro na comunicação com a Memória de Fita-Detalhe"); break;
                    case 7: ExibeErro("Erro " + erroNum + " => Memória Fiscal não inicializada"); break;
                    case 8: ExibeErro("Erro " + erroNum + " => Memória de Fita-Detalhe não inicializada"); break;
                    case 9: ExibeErro("Erro " + erroNum + " => Memória de Fita-Detalhe já inicializada"); break;
                    case 10: ExibeErro("Erro " + erroNum + " => Memória de Fita-Detalhe foi substituída"); break;
                    case 11: ExibeErro("Erro " + erroNum + " => Memória de Fita-Detalhe já cadastrada"); break;
                    case 12: ExibeErro("Erro " + erroNum + " => Erro na inicialização da Memória de Fita-Detalhe"); break;
                    case 13: ExibeErro("Erro " + erroNum + " => Faltam parâmetros de inicialização na Memória Fiscal"); break;
                    case 14: ExibeErro("Erro " + erroNum + " => Comando não suportado"); break;
                    case 15: ExibeErro("Erro " + erroNum + " => Superaquecimento da cabeça de impressão"); break;
                    case 16: ExibeErro("Erro " + erroNum + " => Perda de dados da Memória de Trabalho"); break;
                    case 17: ExibeErro("Erro " + erroNum + " => Operação habilitada apenas em Modo de Interveção Técnica"); break;
                    case 18: ExibeErro("Erro " + erroNum + " => Operação habilitada apenas em modo fiscal"); break;
                    case 19: ExibeErro("Erro " + erroNum + " => Data inexistente"); break;
                    case 20: ExibeErro("Erro " + erroNum + " => Data inferior ao do último documento"); break;
                    case 21: ExibeErro("Erro " + erroNum + " => Intervalo inconsistente"); break;
                    case 22: ExibeErro("Erro " + erroNum + " => Não existem dados"); break;
                    case 23: ExibeErro("Erro " + erroNum + " => Clichê de formato inválido"); break;
                    case 24: ExibeErro("Erro " + erroNum + " => Erro no verificador da comunicação"); break;
                    case 25: ExibeErro("Erro " + erroNum + " => Senha incorreta"); break;
                    case 26: ExibeErro("Erro " + erroNum + " => Número de decimais para quantidade inválido"); break;
                    case 27: ExibeErro("Erro " + erroNum + " => Número de decimais para valor unitário inválido"); break;
                    case 28: ExibeErro("Erro " + erroNum + " => Tipo de impressão de FD inválido"); break;
                    case 29: ExibeErro("Erro " + erroNum + " => Caracter não estampável"); break;
                    case 30: ExibeErro("Erro " + erroNum + " => Caracter não estampável ou em branco"); break;
                    case 31: ExibeErro("Erro " + erroNum + " => Caracteres não podem ser repetidos"); break;
                    case 32: ExibeErro("Erro " + erroNum + " => Limite de itens atingido"); break;
                    case 33: ExibeErro("Erro " + erroNum + " => Todos os totalizadores fiscais já estão programados"); break;
                    case 34: ExibeErro("Erro " + erroNum + " => Totalizador fiscal já programado"); break;
                    case 35: ExibeErro("Erro " + erroNum + " => Todos os totalizadores não fiscais já estão programados"); break;
                    case 36: ExibeErro("Erro " + erroNum + " => Totalizador não fiscal já programado"); break;
                    case 37: ExibeErro("Erro " + erroNum + " => Todos os relatórios gerenciais já estão programados"); break;
                    case 38: ExibeErro("Erro " + erroNum + " => Relatório gerencial já programado"); break;
                    case 39: ExibeErro("Erro " + erroNum + " => Meio de pagamento já programado"); break;
                    case 40: ExibeErro("Erro " + erroNum + " => Índice inválido"); break;
                    case 41: ExibeErro("Erro " + erroNum + " => Índice do meio de pagamento inválido"); break;
                    case 42: ExibeErro("Erro " + erroNum + " => Erro gravando número de decimais na Memória Fiscal"); break;
                    case 43: ExibeErro("Erro " + erroNum + " => Erro gravando moeda na Memória Fiscal"); break;
                    case 44: ExibeErro("Erro " + erroNum + " => Erro gravando símbolos de decodificação do GT na Memória Fiscal"); break;
                    case 45: ExibeErro("Erro " + erroNum + " => Erro gravando número de fabricação da Memória de Fita-Detalhe na Memória Fiscal"); break;
                    case 46: ExibeErro("Erro " + erroNum + " => Erro gravando usuário na Memória Fiscal"); break;
                    case 47: ExibeErro("Erro " + erroNum + " => Erro gravando GT do usuário anterior na Memória Fiscal"); break;
                    case 48: ExibeErro("Erro " + erroNum + " => Erro gravando registro de marcação na Memória Fiscal"); break;
                    case 49: ExibeErro("Erro " + erroNum + " => Erro gravando Contador de Reinício de Operação na Memória Fiscal"); break;
                    case 50: ExibeErro("Erro " + erroNum + " => Erro gravando impressão de Fita-Datalhe na Memória Fiscal"); break;
                    case 51: ExibeErro("Erro " + erroNum + " => Campo em branco ou zero não permitido"); break;
                    case 52: ExibeErro("Erro " + erroNum + " => Campo reservado a gravação da moeda na Memória Fiscal esgotado"); break;
                    case 53: ExibeErro("Erro " + erroNum + " => Campo reservado a gravação da tabela de GT na Memória Fiscal esgotado"); break;
                    case 54: ExibeErro("Erro " + erroNum + " => Campo reservado a gravação do NS da Memória de Fita-Detalhe na Memória Fiscal esgotado"); break;
                    case 55: ExibeErro("Erro " + erroNum + " => Campo reservado a gravação de usuário na Memória Fiscal esgotado"); break;
                    case 56: ExibeErro("Erro " + erroNum + " => CNPJ inválido"); break;
                    case 57: ExibeErro("Erro " + erroNum + " => Contador de Redução Z e Contador de Reinício de Operação em zero"); break;
                    case 58: ExibeErro("Erro " + erroNum + " => Intervalo invertido"); break;
                    case 59: ExibeErro("Erro " + erroNum + " => Utilize apenas 0 ou 1\t"); break;
                    case 60: ExibeErro("Erro " + erroNum + " => Configuração permitida apenas imediatamente a Redução Z"); break;
                    case 61: ExibeErro("Erro " + erroNum + " => Símbolo gráfico inválido"); break;
                    case 62: ExibeErro("Erro " + erroNum + " => Falta pelo menos 1 campo no nome da moeda para cheque"); break;
                    case 63: ExibeErro("Erro " + erroNum + " => Código supera o valor 255"); break;
                    case 64: ExibeErro("Erro " + erroNum + " => Utilize valores entre 25 e 80"); break;
                    case 65: ExibeErro("Erro " + erroNum + " => Utilize valores entre 1 e 15"); break;
                    case 66: ExibeErro("Erro " + erroNum + " => Utilize valores entre 0 e 7250"); break;
                    case 67: ExibeErro("Erro " + erroNum + " => Data informada não coincide com a data do Emissor de Cupom Fiscal"); break;
                    case 68: ExibeErro("Erro " + erroNum + " => Deve ajustar o relógio - permitido apenas em Modo de Interveção Técnica"); break;
                    case 69: ExibeErro("Erro " + erroNum + " => Erro ao ajustar o relógio"); break;
                    case 70: ExibeErro("Erro " + erroNum + " => Capacidade da Memória Fiscal esgotada"); break;
                    case 71: ExibeErro("Erro " + erroNum + " => Versão do SB gravado na Memória Fiscal incorreta"); break;
                    case 72: ExibeErro("Erro " + erroNum + " => Impressora Desligada, Sem Papel ou com a Tampa Aberta"); break;
                    case 73: ExibeErro("Erro " + erroNum + " => Nenhum usuário programado"); break;
                    case 74: ExibeErro("Erro " + erroNum + " => Utilize apenas dígitos numéricos"); break;
                    case 75: ExibeErro("Erro " + erroNum + " => Campo não pode estar em zero"); break;
                    case 76: ExibeErro("Erro " + erroNum + " => Campo não pode estar em branco"); break;
                    case 77: ExibeErro("Erro " + erroNum + " => Valor da operação não pode ser zero"); break;
                    case 78: ExibeErro("Erro " + erroNum + " => Cupom Fiscal aberto"); break;
                    case 79: ExibeErro("Erro " + erroNum + " => Comprovante Não-Fiscal aberto"); break;
                    case 80: ExibeErro("Erro " + erroNum + " => Comprovante de Crédito e Débito aberto"); break;
                    case 81: ExibeErro("Erro " + erroNum + " => RG aberto"); break;
                    case 82: ExibeErro("Erro " + erroNum + " => Cupom Fiscal não aberto"); break;
                    case 83: ExibeErro("Erro " + erroNum + " => Comprovante Não-Fiscal não aberto"); break;
                    case 84: ExibeErro("Erro " + erroNum + " => Comprovante de Crédito e Débito não aberto"); break;
                    case 85: ExibeErro("Erro " + erroNum + " => RG não aberto"); break;
                    case 86: ExibeErro("Erro " + erroNum + " => Comprovante de Crédito e Débito ou RG não aberto"); break;
                    case 87: ExibeErro("Erro " + erroNum + " => Documento já totalizado"); break;
                    case 88: ExibeErro("Erro " + erroNum + " => Redução Z do movimento anterior pendente"); break;
                    case 89: ExibeErro("Erro " + erroNum + " => Já emitiu Redução Z de hoje"); break;
                    case 90: ExibeErro("Erro " + erroNum + " => Totalizador sem alíquota programada"); break;
                    case 91: ExibeErro("Erro " + erroNum + " => Campo de código ausente"); break;
                    case 92: ExibeErro("Erro " + erroNum + " => Campo de descrição ausente"); break;
                    case 93: ExibeErro("Erro " + erroNum + " => VU ou quantidade em zero"); break;
                    case 94: ExibeErro("Erro " + erroNum + " => Item ainda não vendido"); break;
                    case 95: ExibeErro("Erro " + erroNum + " => Desconto ou acréscimo não pode ser zero"); break;
                    case 96: ExibeErro("Erro " + erroNum + " => Item já possui desconto ou acréscimo"); break;
                    case 97: ExibeErro("Erro " + erroNum + " => Ítem cancelado"); break;
                    case 98: ExibeErro("Erro " + erroNum + " => Operação inibida por configuração"); break;
                    case 99: ExibeErro("Erro " + erroNum + " => Opção não suportada"); break;
                    case 100: ExibeErro("Erro " + erroNum + " => Desconto ou acréscimo supera valor bruto"); break;
                    case 101: ExibeErro("Erro " + erroNum + " => Desconto ou acréscimo final de valor zero"); break;
                    case 102: ExibeErro("Erro " + erroNum + " => Valor bruto zero"); break;
                    case 103: ExibeErro("Erro " + erroNum + " => Overflow no valor do item"); break;
                    case 104: ExibeErro("Erro " + erroNum + " => Overflou no valor do desconto ou acréscimo"); break;
                    case 105: ExibeErro("Erro " + erroNum + " => Overflow na capacidade do documento"); break;
                    case 106: ExibeErro("Erro " + erroNum + " => Overflow na capacidade do totalizador"); break;
                    case 107: ExibeErro("Erro " + erroNum + " => Item não possui desconto"); break;
                    case 108: ExibeErro("Erro " + erroNum + " => Item já possui desconto"); break;
                    case 109: ExibeErro("Erro " + erroNum + " => Quantidade possui mais de 2 decimais"); break;
                    case 110: ExibeErro("Erro " + erroNum + " => Valor unitário possui mais de 2 decimais"); break;
                    case 111: ExibeErro("Erro " + erroNum + " => Quantidade a cancelar deve ser inferior a total"); break;
                    case 112: ExibeErro("Erro " + erroNum + " => Campo de descrição deste item não mais presente na Memória de Trabalho"); break;
                    case 113: ExibeErro("Erro " + erroNum + " => Subtotal não possui desconto ou acréscimo"); break;
                    case 114: ExibeErro("Erro " + erroNum + " => Não em fase de totalização"); break;
                    case 115: ExibeErro("Erro " + erroNum + " => Não em fase de venda ou totalização"); break;
                    case 116: ExibeErro("Erro " + erroNum + " => Mais de 1 desconto ou acréscimo não permitido"); break;
                    case 117: ExibeErro("Erro " + erroNum + " => Valor do desconto ou acréscimo supera subtotal"); break;
                    case 118: ExibeErro("Erro " + erroNum + " => Meio de pagamento não programado"); break;
                    case 119: ExibeErro("Erro " + erroNum + " => Não em fase de pagamento ou totalização"); break;
                    case 120: ExibeErro("Erro " + erroNum + " => Não em fase de finalização de documento"); break;
                    case 121: ExibeErro("Erro " + erroNum + " => Já emitiu mais Comprovantes de Crédito e Débito que poderia estornar"); break;
                    case 122: ExibeErro("Erro " + erroNum + " => Último documento não é cancelável"); break;
                    case 123: ExibeErro("Erro " + erroNum + " => Estorne Comprovantes de Crédito e Débito"); break;
                    case 124: ExibeErro("Erro " + erroNum + " => Último documento não foi Cupom Fiscal"); break;
                    case 125: ExibeErro("Erro " + erroNum + " => Último documento não foi Comprovante Não-Fiscal"); break;
                    case 126: ExibeErro("Erro " + erroNum + " => Não pode cancelar"); break;
                    case 127: ExibeErro("Erro " + erroNum + " => Pagamento não mais na Memória de Trabalho"); break;
                    case 128: ExibeErro("Erro " + erroNum + " => Já emitiu Comprovante de Crédito e Débito deste pagamento"); break;
                    case 129: ExibeErro("Erro " + erroNum + " => RG não programado"); break;
                    case 130: ExibeErro("Erro " + erroNum + " => Comprovante Não-Fiscal não programado"); break;
                    case 131: ExibeErro("Erro " + erroNum + " => Cópia não disponível"); break;
                    case 132: ExibeErro("Erro " + erroNum + " => Já emitiu segunda via"); break;
                    case 133: ExibeErro("Erro " + erroNum + " => Já emitiu reimpressão"); break;
                    case 134: ExibeErro("Erro " + erroNum + " => Informações sobre o pagamento não disponíveis"); break;
                    case 135: ExibeErro("Erro " + erroNum + " => Já emitiu todas as parcelas"); break;
                    case 136: ExibeErro("Erro " + erroNum + " => Parcelamento somente na sequência"); break;
                    case 137: ExibeErro("Erro " + erroNum + " => Comprovante de Crédito e Débito não encontrado"); break;
                    case 138: ExibeErro("Erro " + erroNum + " => Não pode utilizar SANGRIA ou SUPRIMENTO"); break;
                    case 139: ExibeErro("Erro " + erroNum + " => Pagamento não admite Comprovante de Crédito e Débito"); break;
                    case 140: ExibeErro("Erro " + erroNum + " => Relógio inoperante"); break;
                    case 141: ExibeErro("Erro " + erroNum + " => Usuário sem CNPJ"); break;
                    case 142: ExibeErro("Erro " + erroNum + " => Usuário sem Inscrição Municipal"); break;
                    case 143: ExibeErro("Erro " + erroNum + " => Não se passou 1 hora após o fechamento do último documento"); break;
                    case 144: ExibeErro("Erro " + erroNum + " => Emissor de Cupom Fiscal OFF LINE"); break;
                    case 145: ExibeErro("Erro " + erroNum + " => Documento em emissão"); break;
                    case 146: ExibeErro("Erro " + erroNum + " => COO não coincide"); break;
                    case 147: ExibeErro("Erro " + erroNum + " => Erro na autenticação"); break;
                    case 148: ExibeErro("Erro " + erroNum + " => Erro na impressão de cheque"); break;
                    case 149: ExibeErro("Erro " + erroNum + " => Data não pertence ao século XXI"); break;
                    case 150: ExibeErro("Erro " + erroNum + " => Usuário já programado"); break;
                    case 151: ExibeErro("Erro " + erroNum + " => Descrição do pagamento já utilizada"); break;
                    case 152: ExibeErro("Erro " + erroNum + " => Descrição do totalizador já utilizada"); break;
                    case 153: ExibeErro("Erro " + erroNum + " => Descrição do RG já utilizada"); break;
                    case 154: ExibeErro("Erro " + erroNum + " => Já tem desconto após acréscimo ( ou vice versa )"); break;
                    case 155: ExibeErro("Erro " + erroNum + " => Já programou 15 totalizadores para ICMS"); break;
                    case 156: ExibeErro("Erro " + erroNum + " => Já programou 15 totalizadores para ISS"); break;
                    case 157: ExibeErro("Erro " + erroNum + " => Memória de Fita-Detalhe com problemas"); break;
                    case 158: ExibeErro("Erro " + erroNum + " => Razão social excede 48 caracteres\t"); break;
                    case 159: ExibeErro("Erro " + erroNum + " => Nome fantasia excede 48 caracteres"); break;
                    case 160: ExibeErro("Erro " + erroNum + " => Endereço excede 120 caracteres"); break;
                    case 161: ExibeErro("Erro " + erroNum + " => Identificação do programa aplicativo ausente"); break;
                    case 162: ExibeErro("Erro " + erroNum + " => Valor de desconto supera valor acumulado em totalizador"); break;
                    case 163: ExibeErro("Erro " + erroNum + " => Número de parcelas no pagamento não pode exceder 24"); break;
                    case 164: ExibeErro("Erro " + erroNum + " => Memória de Fita-Detalhe não cadastrada"); break;
                    case 165: ExibeErro("Erro " + erroNum + " => Excedeu limite de impressão de Fita-Datalhe ( capacidade na Memória Fiscal esgotada )"); break;
                    case 166: ExibeErro("Erro " + erroNum + " => Efetivado é igual ao estornado"); break;
                    case 167: ExibeErro("Erro " + erroNum + " => Símbolo da moeda já programado"); break;
                    case 168: ExibeErro("Erro " + erroNum + " => UF inválida"); break;
                    case 169: ExibeErro("Erro " + erroNum + " => UF já programada"); break;
                    case 170: ExibeErro("Erro " + erroNum + " => Erro gravando UF"); break;
                    case 171: ExibeErro("Erro " + erroNum + " => Leitor CMC-7 não instalado"); break;
                    case 172: ExibeErro("Erro " + erroNum + " => Erro de leitura do código CMC-7"); break;
                    case 173: ExibeErro("Erro " + erroNum + " => Autenticação não permitida"); break;
                    case 174: ExibeErro("Erro " + erroNum + " => Operação somente com mecanismo matricial de impacto"); break;
                    case 175: ExibeErro("Erro " + erroNum + " => Coordenadas de cheque inválidas"); break;
                    case 176: ExibeErro("Erro " + erroNum + " => Impressão do verso do cheque somente após a impressão da frente"); break;
                    case 177: ExibeErro("Erro " + erroNum + " => Indice do bitmap inválido"); break;
                    case 178: ExibeErro("Erro " + erroNum + " => Bitmap de tamanho inválido"); break;
                    case 179: ExibeErro("Erro " + erroNum + " => Última Redução Z a mais de 30 dias. Comando de Redução Z deve informar data correta"); break;
                    case 180: ExibeErro("Erro " + erroNum + " => Não documentado, Índice 180 - Por favor entre em contato com o suporte"); break;
                    case 181: ExibeErro("Erro " + erroNum + " => Não documentado, Índice 181 - Por favor entre em contato com o suporte"); break;
                    case 182: ExibeErro("Erro " + erroNum + " => Não documentado, Índice 182 - Por favor entre em contato com o suporte"); break;
                    case 183: ExibeErro("Erro " + erroNum + " => Não documentado, Índice 183 - Por favor entre em contato com o suporte"); break;
                    case 184: ExibeErro("Erro " + erroNum + " => Parâmetro só pode ser “A” ou “T”"); break;
                    case 185: ExibeErro("Erro " + erroNum + " => Falta unidade doproduto"); break;
                    case 186: ExibeErro("Erro " + erroNum + " => Velocidade não permitida"); break;
                    case 187: ExibeErro("Erro " + erroNum + " => Código repetido"); break;
                    case 188: ExibeErro("Erro " + erroNum + " => Fora dos limites"); break;
                    case 189: ExibeErro("Erro " + erroNum + " => Já identificou o consumidor"); break;
                    case 190: ExibeErro("Erro " + erroNum + " => Número de Fabricação incorreto"); break;
                    case 191: ExibeErro("Erro " + erroNum + " => Informação disponível não corresponde a Memória Fiscal informada"); break;
                    case 192: ExibeErro("Erro " + erroNum + " => Memória Fiscal já em uso"); break;
                    case 193: ExibeErro("Erro " + erroNum + " => Falha não recuperável durante a operação"); break;
                    case 194: ExibeErro("Erro " + erroNum + " => Opção inválida"); break;
                    case 195: ExibeErro("Erro " + erroNum + " => Parâmetros inválidos"); break;
                    case 196: ExibeErro("Erro " + erroNum + " => Caracter HEXA inválido"); break;
                    case 197: ExibeErro("Erro " + erroNum + " => Valor insuficiente de pagamento"); break;
                    case 198: ExibeErro("Erro " + erroNum + " => IE inválido"); break;
                    case 199: ExibeErro("Erro " + erroNum + " => Inscrição Municipal inválido"); break;
                    case 301: ExibeErro("Erro " + erroNum + " => CFBP Inibido"); break;
                    case 302: ExibeErro("Erro " + erroNum + " => Modalidade de Transporte inválida"); break;
                    case 303: ExibeErro("Erro " + erroNum + " => Categoria de Transporte inválida\t"); break;
                    case 304: ExibeErro("Erro " + erroNum + " => UF incompatível"); break;
                    case 305: ExibeErro("Erro " + erroNum + " => Comando disponível apenas em CF genérico"); break;
                    case 400: ExibeErro("Erro " + erroNum + " => Chave não carregada"); break;
                    case 401: ExibeErro("Erro " + erroNum + " => Chave inválida"); break;
                    case 402: ExibeErro("Erro " + erroNum + " => Chave inválida"); break;
                    case 403: ExibeErro("Erro " + erroNum + " => Erro na codificação"); break;


                    default: ExibeErro("Erro " + erroNum + " => Impressora Desligada, Sem Papel ou com a Tampa Aberta"); break;
                }

            }
            catch (Exception ex)
            {
                // Reached only if ExibeErro itself throws, since the switch does nothing but call
                // it.
                ExibeErro("Erro ao encontrar Número do Erro e sua correspondência");
            }
        }

        /// <summary>
        /// Sends texts to DLL_Logs.AddErro. retornoImpressora, TrataNumeroErro and many catch
        /// blocks report through here, while the LMF methods and the retry notes write to Log.Save
        /// instead.
        /// </summary>
        void ExibeErro(string MSGErro)
        {
            DLL_Logs.AddErro(MSGErro);
        }
        /// <summary>
        /// Converts x with ConvertValue.ToInt and logs the matching text. The four-space test runs
        /// after the conversion, so a reply of exactly four spaces logs nothing. A code without a
        /// case, such as 9, gets the generic text with its number, and any failure inside,
        /// including the conversion, is logged as a failure to read the extended error.
        /// </summary>
        void ErroExtendido(string x)
        {
            try
            {
                int retorno = Kcms.Class.ConvertValue.ToInt(x);

                if (x != new string(' ', 4))
                {
                    switch (retorno)
                    {
                        case 0: ExibeErro("IF em modo Manutenção. Foi ligada sem o Jumper de Operação\n"); break;
                        case 1: ExibeErro("Método disponível somente em modo Manutenção\n"); break;
                        case 2: ExibeErro("Erro durante a gravação da Memória Fiscal\n"); break;
                        case 3: ExibeErro("Memória Fiscal esgotada\n"); break;
                        case 4: ExibeErro("Erro no relógio interno da IF\n"); break;
                        case 5: ExibeErro("Falha mecânica na IF\n"); break;
                        case 6: ExibeErro("Erro durante a leitura da Memória Fiscal\n"); break;
                        case 7: ExibeErro("Metodo permitido apenas em modo fiscal IF (sem jmper)\n"); break;
                        case 8: ExibeErro("Relatório Gerêncial não aberto\n"); break;
                        case 10: ExibeErro("Documento sendo emitido\n"); break;
                        case 11: ExibeErro("Documento não foi aberto\n"); break;
                        case 12: ExibeErro("Não existe documento a cancelar\n"); break;
                        case 13: ExibeErro("Dígito não numérico não esperado, foi encontrado nos Parâmetros do Método\n"); break;
                        case 14: ExibeErro("Não há mais memória disponível para esta operação/Não há nenhuma posição de méria disponível\n"); break;
                        case 15: ExibeErro("Item a cancelar não foi encontrado\n"); break;
                        case 16: ExibeErro("Erro de sintaxe no método\n"); break;
                        case 17: ExibeErro("\"Estouro\" de capacidade numérica (overflow)\n"); break;
                        case 18: ExibeErro("Selecionado totalizador tributado com alíquota de imposto não definida\n"); break;
                        case 19: ExibeErro("Memória Fiscal vazia\n"); break;
                        case 20: ExibeErro("Não existem campos que requerem atualização\n"); break;
                        case 21: ExibeErro("Detectado proximidade do final da bobina de papel\n"); break;
                        case 22: ExibeErro("Cupom de Redução Z já foi emitido. IF inoperante até 0:00h do próximo dia\n"); break;
                        case 23: ExibeErro("Redução Z do período anterior ainda pendente. IF inoperante\n"); break;
                        case 24: ExibeErro("Valor de desconto ou acréscimo inválido (limitado a 100%)\n"); break;
                        case 25: ExibeErro("Caractere inválido foi encontrado nos Parâmetros do Métodos\n"); break;
                        case 26: ExibeErro("Médoto não pode ser executado\n"); break;
                        case 27: ExibeErro("Impressora fora de Linha/Nenhum periférico conectado a interface auxiliar\n"); break;
                        case 28: ExibeErro("Foi encontrado um campo em zero\n"); break;
                        case 29: ExibeErro("Documento anterior não foi Cupom Fiscal. Não pode emitir Cupom Adicional\n"); break;
                        case 30: ExibeErro("Acumulador Não Fiscal selecionado não é válido ou não está disponível\n"); break;
                        case 31: ExibeErro("Não pode autenticar. Excedeu 4 repetições ou não é permitida nesta fase\n"); break;
                        case 32: ExibeErro("Cupom adicional inibido por configuração\n"); break;
                        case 35: ExibeErro("Relógio Interno Inoperante\n"); break;
                        case 36: ExibeErro("Versão do firmware gravada na Memória Fiscal não é a esperada\n"); break;
                        case 37: ExibeErro("Alíquota de imposto informada já está carregada na memória\n"); break;
                        case 38: ExibeErro("Forma de pagamento selecionada não é válida\n"); break;
                        case 39: ExibeErro("Erro na seqüência de fechamento do Cupom Fiscal\n"); break;
                        case 40: ExibeErro("IF em Jornada Fiscal. Alteração da configuração não é permitida\n"); break;
                        case 41: ExibeErro("Data inválida. Data fornecida é inferior à última gravada na Memória Fiscal\n"); break;
                        case 42: ExibeErro("Leitura X inicial ainda não foi emitida\n"); break;
                        case 43: ExibeErro("Não pode emitir Comprovante Vinculado\n"); break;
                        case 44: ExibeErro("Cupom de Orçamento não permitido para este estabelecimento(Mensagem do Aplicativo Não Programada)\n"); break;
                        case 45: ExibeErro("Campo obrigatório em branco\n"); break;
                        case 48: ExibeErro("Não pode estornar\n"); break;
                        case 49: ExibeErro("Forma de pagamento indicada não encontrada\n"); break;
                        case 50: ExibeErro("Fim da bobina de papel\n"); break;
                        case 51: ExibeErro("Nenhum usuário cadastrado na Memória Fiscal\n"); break;
                        case 52: ExibeErro("Memória Fiscal não instalada ou não inicializada\n"); break;
                        case 56: ExibeErro("Documento já aberto\n"); break;
                        case 61: ExibeErro("Queda de energia durante a emissão de Cupom Fiscal\n"); break;
                        case 75: ExibeErro("Operação com ISS não permitida (se a sua impressora for uma FS600 ou FS2100T, então será preciso ter uma inscrição municipal gravada em sua impressora para que seja possível programar/utilizar alíquota de serviço)\n"); break;
                        case 76: ExibeErro("Desconto em ISS não permitido neste Emissor de Cupom Fiscal (a programação deverá ser feita por meio de intervenção técnica e caso o Estado permita)\n"); break;
                        case 77: ExibeErro("Acréscimo em IOF inibido\n"); break;
                        case 80: ExibeErro("Periférico na interface auxiliar não pode ser reconhecido\n"); break;
                        case 81: ExibeErro("Solicitado preenchimento de cheque de banco desconhecido\n"); break;
                        case 82: ExibeErro("Solicitado transmissão de mensagem nula pela interface auxiliar\n"); break;
                        case 83: ExibeErro("Extenso do cheque não cabe no espaço disponível\n"); break;
                        case 84: ExibeErro("Erro na comunicação com a interface auxiliar\n"); break;
                        case 85: ExibeErro("Erro no dígito verificador durante comunicação com a PertoCheck\n"); break;
                        case 86: ExibeErro("Falha na carga de geometria de folha de cheque\n"); break;
                        case 87: ExibeErro("Parâmetros do Método: invállido para o campo de data do cheque\n"); break;
                        case 90: ExibeErro("Sequência de validação de número de série inválida\n"); break;
                        case 180: ExibeErro("Mensagem do aplicativo não programada. (Esta mensagem não é opcional e sim uma exigência da legislação e deverá ser programada para que o Emissor de Cupom Fiscal seja liberado para a emissão de documentos fiscais. Para programar a mensagem use os métodos:Daruma_Registry_AplMensagem1(Índice 36) e método:Daruma_Registry_AplMensagem2(Índice 37)\n"); break;
                        case 181: ExibeErro("Não é possivel realizar Redução Z entre 00:00am e 02:00am (Meia Noite e Duas da Manhã) nesta versão de firmware da FS600 (está limitação existe nas versões 1.1 pra baixo\n"); break;
                        case 182: ExibeErro("Tampa aberta\n"); break;
                        default: ExibeErro("Erro extendido não definido nr." + retorno + "\n"); break;
                    }
                }
            }
            catch
            {
                ExibeErro("Erro ao analisar o retorno do erro extendido da impressora\n");
            }
        }

        /// <summary>
        /// Translates a native return code into Resultado, where 1 means success. Any other value
        /// is mapped to a text, and then the status of the last command is read. A printer status
        /// above zero is logged through TrataNumeroErro and gives false. Otherwise a fiscal status
        /// of 1 gives true and one of 2 or more gives false. With both at zero the mapped text is
        /// logged and the result is false. Example: -6 with both statuses 0 logs the -6 text and
        /// returns false.
        /// </summary>
        private void retornoImpressora(int ValorRetornoImpressora, ref bool Resultado)
        {
            int StatusImpressora = 0;
            int StatusFiscal = 0;
            string retorno = string.Empty;
            StringBuilder strLastErrorDescription = new StringBuilder(200);
            if (ValorRetornoImpressora != 1)
            {
                // Switching on the string form matches each number exactly. An unlisted code such
                // as -30 sets the text "[-30] - Retorno Desconhecido!".
                switch (ValorRetornoImpressora.ToString())
                {
                    case "0": retorno = "Erro durante a execução"; break;
                    case "-1": retorno = "Erro do Método"; break;
                    case "-2": retorno = "Parâmetro incorreto"; break;
                    case "-3": retorno = "Alíquota (Situação tributária) não programada"; break;
                    case "-4": retorno = "Chave do Registry não encontrada"; break;
                    case "-5": retorno = "Erro ao Abrir a porta de Comunicação"; break;
                    case "-6": retorno = "Impressora Desligada, Sem Papel ou com a Tampa Aberta"; break;
                    case "-7": retorno = "Erro no Número do Banco"; break;
                    case "-8": retorno = "Erro ao Gravar as informações no arquivo de Status ou de Retorno de Info"; break;
                    case "-9": retorno = "Erro ao Fechar a porta de Comunicação"; break;
                    case "-10": retorno = "Se o Emissor de Cupom Fiscal não tem forma de pagamento e não permite cadastrar esta forma"; break;
                    case "-24": retorno = "Forma de Pagamento não Programada"; break;
                    case "-25": retorno = "Totalizador nao Emissor de Cupom Fiscal Não Vinculado nao Programado"; break;
                    case "-27": retorno = "Foi Detectado Erro ou Warning na Impressora"; break;
                    case "-28": retorno = "Time-Out"; break;
                    case "-40": retorno = "Tag XML Inválida"; break;
                    case "-50": retorno = "Problemas ao Criar Chave no Registry"; break;
                    case "-51": retorno = "Erro ao Gravar LOG"; break;
                    case "-52": retorno = "Erro ao abrir arquivo"; break;
                    case "-53": retorno = "Fim de arquivo"; break;
                    case "-60": retorno = "Erro na tag de formatacao DHTML"; break;
                    case "-90": retorno = "Erro Configurar a Porta de Comunicação"; break;
                    case "-99": retorno = "Parâmetro inválido ou ponteiro nulo de parâmetro"; break;
                    case "-101": retorno = "Erro ao LER ou ESCREVER arquivo"; break;
                    case "-102": retorno = "Erro ao LER ou ESCREVER arquivo"; break;
                    case "-103": retorno = "Não foram encontradas as DLLs auxiliares (lebin.dll e LeituraMFDBin.dll)"; break;
                    case "-104": retorno = "Data informada é inferior ao primeiro documento emitido"; break;
                    case "-105": retorno = "Data informada é maior que a ultima redução Z impressa"; break;
                    default: retorno = "[" + ValorRetornoImpressora.ToString() + "] - Retorno Desconhecido!"; break;
                }

                // The status pair is read only after a non-1 return, so a successful command costs
                // no extra status query.
                DarumaFramework.rStatusUltimoCmdInt_ECF_Daruma(ref StatusImpressora, ref StatusFiscal);
                //Tem prioridade erros da impressora em vez dos do status fiscal
                if (StatusImpressora > 0)
                {
                    TrataNumeroErro(StatusImpressora);
                    Resultado = false;
                }
                else if (StatusFiscal > 0)
                {
                    ExibeErro(strLastErrorDescription.ToString());
                    // A fiscal status of 1 counts as success, so the calling method goes on even
                    // though a message was logged; 2 or more counts as failure.
                    Resultado = StatusFiscal < 2;
                }
                else
                {
                    ExibeErro(retorno);
                    Resultado = false;
                }
            }
            else
                Resultado = true;
        }
        /// <summary>
        /// Wraps retornoImpressora for every printer call. The native call runs while the arguments
        /// are evaluated, before this method is entered, so an exception from the call itself
        /// escapes to the caller's own try. Only exceptions from retornoImpressora are caught here,
        /// and Funcao is used only in that message.
        /// </summary>
        private bool ReturnDaruma(string Funcao, int ValorRetornoImpressora)
        {
            bool res = false;
            try { retornoImpressora(ValorRetornoImpressora, ref res); }
            catch (Exception ex) { ExibeErro("Não foi possível executar a função " + Funcao + ", verifique se os argumentos estão corretos"); }
            return res;
        }
        #endregion

        #region "Funcoes"
        /// <summary>
        /// Retorna o Path onde devem ser salvos os arquivos de retorno de impressão
        /// </summary>
        /// <returns>
        /// Caminho da pasta atual, que deve ser a mesma pasta definida pelo XML DarumaFramework/DarumaFrameworkI para salvar os rel. gerenciais diversos
        /// </returns>
        public string getPathRegistro()
        {
            String path = "";

            // Returns the raw buffer untrimmed, unlike the LMF methods, which strip spaces and
            // '\0' from the same value before building a file path.
            path = RetornaLocalArquivos();

            return path;
        }

        /// <summary>
        /// Returns the value of slot Index from Tributados as 14 digits read as hundredths: slot
        /// text "00000000012345" gives 123.45. The 5-character rate entry of Aliquotas at the same
        /// Index is parsed too, so a non-numeric rate entry makes Convert.ToDecimal throw even
        /// though only the Tributados value is returned.
        /// </summary>
        public decimal calculaAliquota(int Index, string Aliquotas, string Tributados)
        {
            // Index 3 reads Aliquotas characters 15 to 19, dropping the type character, and
            // Tributados characters 42 to 55.
            string sAliquota = Aliquotas.Substring(Index * 5, 5).Substring(1);
            string sValorTributos = Tributados.Substring(Index * 14, 14);

            decimal aliquota = Convert.ToDecimal(sAliquota) / 100;
            decimal tributados = Convert.ToDecimal(sValorTributos) / 100;

            return tributados;
        }

        /// <summary>
        /// Deleta todos os arquivos que forem encontrados no caminho especificado e que atenderem
        /// a uma das extensões especificadas.
        /// </summary>
        public void deletaArquivosPorExtensao(string caminho, List<string> extensions)
        {
            // Each entry of extensions is used as a Directory.GetFiles search pattern, so it needs
            // a wildcard such as "*.txt". A missing folder or a locked file throws out of this
            // method, and files deleted before the failure stay deleted.
            foreach (string ext in extensions)
            {
                string[] arquivos = Directory.GetFiles(caminho, ext);
                foreach (string arq in arquivos)
                {
                    File.Delete(arq);
                }
            }
        }

        string getECR(string retorno)
        {

            // The caller passes an 80-space buffer. The read's verdict is not checked, so a failed
            // read still yields the first four characters of whatever the buffer holds.
            ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("44", ref retorno));

            // Substring(0, 4) throws if the reply has fewer than four characters.
            string strECR = retorno.Substring(0, 4);

            return strECR;
        }

        /// <summary>
        /// Método com por objetivo criar ou limpar o arquivo preenchido com os dados da última redução Z
        /// </summary>
        public void abreResumo()
        {
            // abreResumo, addHeaderResumo and addLinhaResumo all use this fixed path. The
            // C:\daruma folder must already exist, or File.Create throws
            // DirectoryNotFoundException.
            string localArquivo = "C:\\daruma\\dadosUltimaReducaoZ.txt";

            if (!File.Exists(localArquivo))
            {
                // Creating the file and then writing an empty string leaves it existing and empty,
                // so the add methods can read it with File.ReadAllText right away.
                File.Create(localArquivo).Close();
            }

            //Escreve Arquivo limpando o conteúdo antigo.
            StreamWriter sw = new StreamWriter(localArquivo);
            sw.Write("");
            sw.Close();
        }

        /// <summary>
        /// Método responsável por escrever o título da seção
        /// </summary>
        /// <param name="Titulo"> Título do cabeçalho</param>
        public void addHeaderResumo(string Titulo)
        {
            string localArquivo = "C:\\daruma\\dadosUltimaReducaoZ.txt";
            // Each add call reads the whole file, appends to the text and rewrites it. abreResumo
            // must run first, because ReadAllText throws when the file is missing, and the cost of
            // each call grows with the file.
            string texto = File.ReadAllText(localArquivo);

            // Pads the title with 24 - Length/2 dashes on each side to centre it on about 48
            // columns. Example: "VENDAS" (6 characters) gets 21 dashes on each side, 48 characters
            // in all; a 7-character title also gets 21 per side, 49 in all. A title of 50
            // characters or more makes the count negative, and new string throws.
            texto += new string('-', 24 - Titulo.Length / 2);
            texto += Titulo;
            texto += new string('-', 24 - Titulo.Length / 2);

            //Escreve Arquivo com o conteúdo antigo.
            StreamWriter sw = new StreamWriter(localArquivo);
            sw.WriteLine(texto);
            sw.Close();
        }

        /// <summary>
        /// Método que adiciona ao arquivo de resumo uma linha com o título e a informação do campo.
        /// </summary>
        /// <param name="Titulo">Titulo do Campo  </param>
        /// <param name="Informacao">Informação do campo</param>
        public void addLinhaResumo(string Titulo, string Informacao)
        {
            string localArquivo = "C:\\daruma\\dadosUltimaReducaoZ.txt";
            string texto = File.ReadAllText("C:\\daruma\\dadosUltimaReducaoZ.txt");

            // Builds a 48-column line: the title padded with dots to 23 characters, a colon, then
            // spaces so that Informacao ends at column 48. Example: "COO" and "123456" give "COO",
            // 20 dots, ":", 18 spaces and "123456". A title over 23 characters or a value over 24
            // makes a count negative and throws.
            texto += Titulo;

            texto += new string('.', 23 - Titulo.Length);

            texto += ":";

            texto += new string(' ', 24 - Informacao.Length);

            texto += Informacao;

            //Escreve Arquivo com o conteúdo antigo.
            StreamWriter sw = new StreamWriter(localArquivo);
            sw.WriteLine(texto);
            sw.Close();
        }

        /// <summary>
        /// Reads Str as an integer and formats it with Cfg.NrCasasVlrUnit decimal places, using the
        /// current culture's decimal separator. Example: with 2 places "150" is formatted as 150
        /// with two decimals, "150.00" where the separator is a period. Text that is not an integer
        /// throws FormatException.
        /// </summary>
        public string preConverte(string Str)
        {
            // "0." padded with zeros to 2 + the number of places, so 3 places give "0.000".
            // KCMS_VenderItem and KCMS_MapaResumo build the same pattern.
            string Unid = "0.".PadRight(2 + Cfg.NrCasasVlrUnit, '0');
            Str = Convert.ToInt32(Str).ToString(Unid);
            return Str;
        }


        #endregion

        #region "Ler Status"
        /// <summary>
        /// Always returns true. LerStatus logs its own failure and leaves the rows of Bits it did
        /// not reach unchanged.
        /// </summary>
        public override bool LeituraStatus()
        {
            LerStatus();
            return true;
        }
        #endregion

        #region "Metodos Publicos"

        #region "Retornos"

        /// <summary>
        /// Adiciona totalizador à lista de totalizadores.
        /// </summary>
        /// <param name="descricao">Descrição do Totalizador</param>
        /// <param name="svalor">Valor do Totalizador</param>
        /// <param name="codigo">Código do Totalizador</param>
        /// <param name="tipo">Tipo do Totalizador</param>
        /// <param name="numTot">Número do Totalizador</param>
        private void addTotalizador(string descricao, string svalor, string codigo, string tipo, string numTot)
        {
            DLL_IMP.stcTotalizador t = new DLL_IMP.stcTotalizador();

            // svalor is digit text from the printer reply, and getValor reads its last two digits
            // as cents, so "00000000012345" is stored as 123.45.
            decimal valor = getValor(svalor);

            t.Descricao = descricao;
            t.Valor = valor;
            t.Codigo = codigo;
            t.Tipo = tipo;
            t.numTotalizador = numTot;

            Totalizadores.Add(t);
        }

        /// <summary>
        /// Retorna a descrição da alíquota tributada.
        /// </summary>
        /// <param name="retorno">String de retorno da função</param>
        /// <param name="codigo">Código a ser retornado por referência de acordo com a descrição encontrada.</param>
        /// <param name="numTotalizador">Número do totalizador completo (N° + T/S)</param>
        /// <param name="tipoAliquota">Tipo da aliquota. Ex.: S ou T</param>
        /// <param name="aliquotaProgramada">Determina se a aliquota em questão é, em fato, programada.</param>
        /// <returns>Descrição da Alíquota de Tributo</returns>
        private string getDescricaoAliquotaTributada(string retorno, out string codigo, int numTotalizador, out string tipoAliquota, out bool aliquotaProgramada)
        {
            // retorno is one 5-character entry: character 0 is the type and characters 1 to 4 the
            // rate. Example: "11800" gives tributo "1", aliquota "18,00", tipoAliquota "T" and the
            // description "ICMS 18,00%". codigo is the formatted totalizer number followed by "T"
            // and "1800".
            string tributo = retorno[0].ToString();
            string aliquota = retorno[1].ToString() + retorno[2].ToString() + "," + retorno[3].ToString() + retorno[4].ToString();

            codigo = Kcms.Class.ConvertValue.ToString(numTotalizador.ToString(), 2, '0', System.Windows.Forms.HorizontalAlignment.Right);

            aliquotaProgramada = true;

            tipoAliquota = "";

            // Type 1 maps to ICMS with T and type 2 to ISSQN with S. Any other character leaves
            // tipoAliquota empty and aliquotaProgramada false, which ends the scan in
            // getAliquotasTributadas.
            if (tributo == "1")
            {
                tributo = "ICMS";
                tipoAliquota = "T";
            }
            else if (tributo == "2")
            {
                tributo = "ISSQN";
                tipoAliquota = "S";
            }
            else
                aliquotaProgramada = false;


            codigo = codigo + tipoAliquota;
            codigo = codigo + retorno.Substring(1, 4);

            return tributo + " " + aliquota + "%";
        }

        /// <summary>
        /// Método responsável por analisar as alíquotas tributadas e decidir, por fim, as alíquotas que realmente são
        /// programadas e preenche a lista de Totalizadores com elas.
        /// </summary>
        /// <param name="tiposAliquotasTributadas">Tipos de aliquotas tributadas que serão anlisadas.</param>
        /// <param name="valoresAliquotasTributadas">Valores de cada aliquota.</param>
        private void getAliquotasTributadas(string tiposAliquotasTributadas, string valoresAliquotasTributadas)
        {
            bool aliquotaProgramada = true;
            // Walks the 16 entries in order and stops at the first one not programmed, so later
            // entries are never read even when programmed. Example: entries 1 and 2 typed 1, entry
            // 3 typed 0 and entry 4 typed 2 give two totalizers.
            for (int i = 0; i < 16; i++)
            {
                string codigo = "";

                // Entry i has 5 type characters at 5i and 14 value characters at 14i. 16 entries
                // therefore need 80 and 224 characters, the lengths
                // KCMS_retornaTotalizadoresUltimaRZ cuts.
                string strAliquota = tiposAliquotasTributadas.Substring(i * 5, 5);
                string strVlrTotalizador = valoresAliquotasTributadas.Substring(i * 14, 14);
                string tipoAliquota = "";

                string descricao = getDescricaoAliquotaTributada(strAliquota, out codigo, i + 1, out tipoAliquota, out aliquotaProgramada);
                // Totalizer numbers are 1-based: entry 0 becomes totalizer "1".
                string numeroTotalizador = (i + 1).ToString();

                if (aliquotaProgramada)
                    addTotalizador(descricao, strVlrTotalizador, codigo, tipoAliquota, numeroTotalizador);
                else
                    i = 16;
            }
        }

        /// <summary>
        /// Preenche a lista com o Totalizador de Descontos em ICMS
        /// </summary>
        /// <param name="retorno">String de retorno da função</param>
        private void getTotalizadorDesconto_ICMS(string retorno)
        {
            // Offsets into the 1164-character index 140 reply follow the field order
            // KCMS_MapaResumo slices. After 8 date characters and two 18-character grand totals (8
            // + 36 = 44), the discounts sit at 44 (ICMS) and 58 (ISSQN).
            string str_valor = retorno.Substring(44, 14);
            addTotalizador("ICMS Desconto", str_valor, "DT", "", "");
        }
        /// <summary>
        /// Preenche a lista com o Totalizador de Acréscimos em ICMS
        /// </summary>
        /// <param name="retorno">String de retorno da função</param>
        private void getTotalizadorAcrescimo_ICMS(string retorno)
        {
            // 100 = 44 + four 14-character fields: two discounts and two cancellations.
            string str_valor = retorno.Substring(100, 14);
            addTotalizador("ICMS Acréscimo", str_valor, "AT", "", "");
        }
        /// <summary>
        /// Preenche a lista com o Totalizador de Cancelamentos em ICMS
        /// </summary>
        /// <param name="retorno">String de retorno da função</param>
        private void getTotalizadorCancelamento_ICMS(string retorno)
        {
            // 72 = 58 + 14, right after the ISSQN discount.
            string str_valor = retorno.Substring(72, 14);
            addTotalizador("ICMS Cancelamento", str_valor, "Can-T", "", "");
        }

        /// <summary>
        /// Preenche a lista com o Totalizador de Descontos em ISSQN
        /// </summary>
        /// <param name="retorno">String de retorno da função</param>
        private void getTotalizadorDesconto_ISSQN(string retorno)
        {
            string str_valor = retorno.Substring(58, 14);
            addTotalizador("ISSQN Desconto", str_valor, "DS", "", "");
        }
        /// <summary>
        /// Preenche a lista com o Totalizador de Acréscimos em ISSQN
        /// </summary>
        /// <param name="retorno">String de retorno da função</param>
        private void getTotalizadorAcrescimo_ISSQN(string retorno)
        {
            string str_valor = retorno.Substring(114, 14);
            addTotalizador("ISSQN Acréscimo", str_valor, "AS", "", "");
        }
        /// <summary>
        /// Preenche a lista com o Totalizador de Cancelamentos em ISSQN
        /// </summary>
        /// <param name="retorno">String de retorno da função</param>
        private void getTotalizadorCancelamento_ISSQN(string retorno)
        {
            string str_valor = retorno.Substring(86, 14);
            addTotalizador("ISSQN Cancelamento", str_valor, "Can-S", "", "");
        }

        /// <summary>
        /// Preenche a lista com o Totalizador de F1 e F2 em ICMS
        /// </summary>
        /// <param name="retorno">String de retorno da função</param>
        private void getTotalizadorST_ICMS(string retorno)
        {
            // The per-rate values fill characters 128 to 351 (16 × 14), so F1 and F2 start at 352
            // and 366. The I, N, FS, IS and NS pairs follow in 14-character steps up to character
            // 519.
            string str_valor1 = retorno.Substring(352, 14);
            string str_valor2 = retorno.Substring(366, 14);
            addTotalizador("ICMS SubstTrib.", str_valor1, "F1", "", "");
            addTotalizador("ICMS SubstTrib.", str_valor2, "F2", "", "");
        }
        /// <summary>
        /// Preenche a lista com o Totalizador de I1 e I2 em ICMS
        /// </summary>
        /// <param name="retorno">String de retorno da função</param>
        private void getTotalizadorIsento_ICMS(string retorno)
        {
            // 380 = 352 + 2 × 14, right after the F pair.
            string str_valor1 = retorno.Substring(380, 14);
            string str_valor2 = retorno.Substring(394, 14);
            addTotalizador("ICMS Isento", str_valor1, "I1", "", "");
            addTotalizador("ICMS Isento", str_valor2, "I2", "", "");
        }
        /// <summary>
        /// Preenche a lista com o Totalizador de N1 e N2 em ICMS
        /// </summary>
        /// <param name="retorno">String de retorno da função</param>
        private void getTotalizadorNaoIncidencia_ICMS(string retorno)
        {
            string str_valor1 = retorno.Substring(408, 14);
            string str_valor2 = retorno.Substring(422, 14);
            addTotalizador("ICMS Não incidência", str_valor1, "N1", "", "");
            addTotalizador("ICMS Não incidência", str_valor2, "N2", "", "");
        }

        /// <summary>
        /// Preenche a lista com o Totalizador de F1 e F2 em ISSQN
        /// </summary>
        /// <param name="retorno">String de retorno da função</param>
        private void getTotalizadorST_ISSQN(string retorno)
        {
            // 436 = 422 + 14, right after the ICMS N2 field.
            string str_valor1 = retorno.Substring(436, 14);
            string str_valor2 = retorno.Substring(450, 14);
            addTotalizador("ISSQN SubstTrib", str_valor1, "FS1", "", "");
            addTotalizador("ISSQN SubstTrib.", str_valor2, "FS2", "", "");
        }
        /// <summary>
        /// Preenche a lista com o Totalizador de I1 e I2 em ISSQN
        /// </summary>
        /// <param name="retorno">String de retorno da função</param>
        private void getTotalizadorIsento_ISSQN(string retorno)
        {
            string str_valor1 = retorno.Substring(464, 14);
            string str_valor2 = retorno.Substring(478, 14);
            addTotalizador("ISSQN Isento", str_valor1, "IS1", "", "");
            addTotalizador("ISSQN Isento", str_valor2, "IS2", "", "");
        }
        /// <summary>
        /// Preenche a lista com o Totalizador de N1 e N2 em ISSQN
        /// </summary>
        /// <param name="retorno">String de retorno da função</param>
        private void getTotalizadorNaoIncidencia_ISSQN(string retorno)
        {
            // 506 + 14 = 520, where the 280-character non-fiscal block begins.
            string str_valor1 = retorno.Substring(492, 14);
            string str_valor2 = retorno.Substring(506, 14);
            addTotalizador("ISSQN Não incidência", str_valor1, "NS1", "", "");
            addTotalizador("ISSQN Não incidência", str_valor2, "NS2", "", "");
        }

        /// <summary>
        /// Preenche a lista com o Totalizador de Operações Não Fiscais
        /// </summary>
        /// <param name="retorno">String de retorno da função</param>
        private void getTotalizadorOperacoesNaoFiscais(string retorno)
        {
            // Characters 520 to 799 hold 20 values of 14 characters each, summed into one "Oper.
            // Não Fiscais" totalizer.
            string str_vlrs_totNaoFiscs = retorno.Substring(520, 280);
            decimal valor = 0;
            const int tam = 14;

            for (int i = 0; i < 20; i++)
            {
                string str_valor = str_vlrs_totNaoFiscs.Substring(tam * i, tam);
                valor += getValor(str_valor);
            }
            // The sum is turned back into bare digits because addTotalizador runs getValor again,
            // which reinserts the last two digits as cents. The round trip holds only while the
            // text of valor carries exactly two decimal digits: "20,00" becomes "2000" and then
            // 20.00 again.
            string digitos = Kcms.Class.ConvertValue.ToString(valor).Replace(".", "").Replace(",", "");
            addTotalizador("Oper. Não Fiscais", digitos, "OPNF", "", "");
        }

        /// <summary>
        /// Recupera o valor referente ao totalizador verificado.
        /// </summary>
        /// <param name="valor">Valor do Totalizador</param>
        /// <returns>Valor decimal, considerando os dois últimos dígitos como casas decimais.</returns>
        private decimal getValor(string valor)
        {
            int cont = valor.Length;
            decimal valorRetorno;

            // Reads valor as digits whose last two are cents by inserting a comma before them:
            // "12345" becomes "123,45". Text of one or two characters is converted as it stands,
            // with no cents split.
            if (cont < 3)
            {
                valorRetorno = Kcms.Class.ConvertValue.ToDecimal(valor);
            }
            else
            {
                string strValor = valor.Substring(0, cont - 2) + "," + valor.Substring(cont - 2, 2);
                valorRetorno = Kcms.Class.ConvertValue.ToDecimal(strValor);
            }

            return valorRetorno;
        }

        /// <summary>
        /// Formata o valor recebido no padrão #,##0.00.
        /// </summary>
        /// <param name="valor">Valor do totalizador</param>
        /// <returns>Valor formatado.</returns>
        private string formataValor(string valor)
        {
            decimal valorConvertido = getValor(valor);
            // The "#,##0.00" format uses the current culture's group and decimal separators.
            string valorRetorno = valorConvertido.ToString("#,##0.00");

            return valorRetorno;
        }


        /// <summary>
        /// Altera as configurações de chave do produto DarumaFramework para o modo de registro 2
        /// e grava os valores padrão do ECF.
        /// </summary>
        /// <param name="porta">Porta serial do ECF</param>
        private bool DefinirModoRegistroDaruma(string porta)
        {
            bool resultado = false;
            try
            {
                // retornoStatus starts as Livre, and KCMS_LerStatus only overwrites it after a
                // successful read, so a failed status read still lets the setup below run. When a
                // coupon is in progress, all writes are skipped and true is returned with the keys
                // as they were.
                _RetornoStatus retornoStatus = _RetornoStatus.Livre;
                KCMS_LerStatus(_Status.ECF_Status, ref retornoStatus);
                if (retornoStatus == _RetornoStatus.Livre)
                {

                    // Switches the framework to registry mode 2 and writes the defaults. Failures
                    // of these calls are logged but do not affect the return value.
                    ReturnDaruma("eDefinirModoRegistro_Daruma", DarumaFramework.eDefinirModoRegistro_Daruma("2"));

                    ReturnDaruma("regAlterarValor_Daruma", DarumaFramework.regAlterarValor_Daruma("START\\TipoRegistro", "2"));

                    //Grava valores
                    ReturnDaruma("regAlterarValor_Daruma", DarumaFramework.regAlterarValor_Daruma("ECF\\MensagemApl1", "****** Obrigado pela preferência! ******"));

                    ReturnDaruma("regAlterarValor_Daruma", DarumaFramework.regAlterarValor_Daruma("ECF\\MensagemApl2", "************* Volte Sempre *************"));

                    ReturnDaruma("regAlterarValor_Daruma", DarumaFramework.regAlterarValor_Daruma("ECF\\RetornarAvisoErro", "1"));

                    ReturnDaruma("regAlterarValor_Daruma", DarumaFramework.regAlterarValor_Daruma("ECF\\ReducaoZAutomatica", "0"));

                    // AguardarImpressao 0, AguardarBitmapRZ 0 and TimeOutReducaoZ 30 are the
                    // values KCMS_ReducaoZ restores after raising them for the reduction.
                    ReturnDaruma("regAlterarValor_Daruma", DarumaFramework.regAlterarValor_Daruma("ECF\\AguardarImpressao", "0"));
                    ReturnDaruma("regAlterarValor_Daruma", DarumaFramework.regAlterarValor_Daruma("ECF\\AguardarBitmapRZ", "0"));
                    ReturnDaruma("regAlterarValor_Daruma", DarumaFramework.regAlterarValor_Daruma("ECF\\ArredondarTruncar", "T"));
                    ReturnDaruma("regAlterarValor_Daruma", DarumaFramework.regAlterarValor_Daruma("ECF\\REDUCAOZ\\TimeOutReducaoZ", "30"));

                    // Only the port write and the product definition decide the result, and both
                    // must succeed for true.
                    resultado = ReturnDaruma("regAlterarValor_Daruma", DarumaFramework.regAlterarValor_Daruma("ECF\\PortaSerial", porta));

                    resultado &= ReturnDaruma("eDefinirProduto_Daruma", DarumaFramework.eDefinirProduto_Daruma("FISCAL"));
                }
                else
                {
                    return true;
                }
            }
            catch { }
            return resultado;
        }

        /// <summary>
        /// Recupera valor parametrizado na tag recuperada.
        /// </summary>
        /// <param name="chave">tag que se deseja recuperar.</param>
        /// <param name="produto">Tipo de registro.(ECF,NFCE)</param>
        /// <returns>Valor da tag.</returns>
        private string RetornaValorChave(string produto, string chave)
        {
            bool resultado = false;
            string dados = new string(' ', 90);
            try
            {
                // The read's verdict is not passed on; the buffer is returned as it stands,
                // without trimming.
                resultado = ReturnDaruma("regRetornaValorChave_DarumaFramework", DarumaFramework.regRetornaValorChave_DarumaFramework(produto, chave, ref dados));
            }
            catch (Exception ex)
            {
                ExibeErro("Exceção ao retornar valor da chave " + chave + " do produto " + produto);
            }

            return dados;
        }

        /// <summary>
        /// Opens the printer in a fixed order: DarumaFrameWork.dll must be in the current working
        /// directory, the registry setup must succeed and the printer must answer the on check.
        /// Only then is the rate table loaded. This is the only place that calls
        /// populaMatrizAliquotas, so until it succeeds KCMS_VenderItem sees null slots.
        /// </summary>
        public override bool KCMS_AbrirPorta(string porta)
        {
            bool resultado = false;
            try
            {
                // Checked against the current working directory, which can differ from the folder
                // the executable runs from.
                string pathDll = Directory.GetCurrentDirectory() + @"\DarumaFrameWork.dll";

                if (File.Exists(pathDll))
                {
                    if (DefinirModoRegistroDaruma(porta))
                    {
                        if (ReturnDaruma("rVerificarImpressoraLigada_ECF_Daruma", DarumaFramework.rVerificarImpressoraLigada_ECF_Daruma()))
                        {
                            populaMatrizAliquotas();
                            resultado = true;
                        }
                        else
                            resultado = false;
                    }
                    else
                        resultado = false;
                }
                else
                {
                    resultado = false;
                    ExibeErro("Falha ao inicializar impressora. DarumaFrameWork.dll não encontrada! ");
                }
            }
            catch (Exception)
            {
                ExibeErro("Falha ao Inicializar impressora, Falha ao DefinirProduto como FISCAL");
            }


            return resultado;
        }

        /// <summary>
        /// Returns one bit of the printer status text. byteStatus is the 1-based position of a hex
        /// digit, and bitStatus counts from the least significant bit. Example: the digit "6" is
        /// 0110 in binary and returnByte gives "0110" (least significant first: 0, 1, 1, 0), so
        /// bitStatus 1 returns 1 and bitStatus 0 returns 0. Each call queries the printer again.
        /// </summary>
        int verificaStatus(int byteStatus, int bitStatus)
        {
            StringBuilder bit = new StringBuilder(16);

            // The digits are read even when the call reports failure, as long as the buffer holds
            // text.
            if (ReturnDaruma("rStatusImpressora_ECF_Daruma", DarumaFramework.rStatusImpressora_ECF_Daruma(bit)) || bit.Length > 0)
            {
                // The last two characters are dropped before indexing. A one-character reply makes
                // ToString throw, and a byteStatus beyond the remaining length makes Substring
                // throw.
                string string_bit = bit.ToString(0, bit.Length - 2);
                string hex = string_bit.Substring(byteStatus - 1, 1);
                // Parses a single hex digit, 0 to 15, so returnByte never needs more than four
                // bits; a wider value would make its padding count negative.
                int converter = Convert.ToInt32(hex, 16);

                return Convert.ToInt16(returnByte(converter).Substring(bitStatus, 1));
            }
            else
                return 0;
        }

        private string returnByte(int b)
        {
            int d = b;
            int a = 0;
            string bits = "";
            // Builds the binary digits of b least significant first and pads them with zeros on
            // the right to four. Examples: 6 gives "0110", 1 gives "1000", and 0 skips the loop
            // and gives "0000".
            while (d != 0)
            {
                a = d % 2;
                d = d / 2;
                bits = bits + a;
            }
            bits = bits + new string('0', 4 - bits.Length);

            return bits;
        }

        /// <summary>
        /// Maps each _StatusInfo flag to a digit position and bit. Some flags share a position,
        /// such as GenericoAberto_TampaAberta and RelGenericoAberto_TampaAberta at digit 1, bit 3,
        /// so they always read the same value. A flag without a case returns 0 without a query.
        /// </summary>
        int retornaInfo(_StatusInfo info)
        {
            int resultado = 0;
            switch (info)
            {
                case _StatusInfo.ECFS_Aberto_TampaAberta: resultado = verificaStatus(1, 0); break;
                case _StatusInfo.FiscalAberto_TampaAberta: resultado = verificaStatus(1, 1); break;
                case _StatusInfo.NaoFiscalAberto_TampaAberta: resultado = verificaStatus(1, 2); break;
                case _StatusInfo.GenericoAberto_TampaAberta:
                case _StatusInfo.RelGenericoAberto_TampaAberta: resultado = verificaStatus(1, 3); break;
                case _StatusInfo.PapelSuficiente: resultado = verificaStatus(2, 0); break;
                case _StatusInfo.PapelPertoDoFim: resultado = verificaStatus(2, 1); break;
                case _StatusInfo.PapelInsuficiente: resultado = verificaStatus(2, 2); break;
                case _StatusInfo.GuilhotinaOK: resultado = verificaStatus(2, 3); break;
                case _StatusInfo.NumeroComprovanteNaoFiscal: resultado = verificaStatus(3, 0); break;
                case _StatusInfo.ComprovanteNaoFiscalAberto:
                case _StatusInfo.ComprovanteNaoFiscalCreditoAberto: resultado = verificaStatus(3, 1); break;
                case _StatusInfo.DadosTransporteProgramados: resultado = verificaStatus(3, 2); break;
                case _StatusInfo.DadosTransporteCPFCNPJProgramados: resultado = verificaStatus(3, 3); break;
                case _StatusInfo.EstadoNormal: resultado = verificaStatus(4, 0); break;
                case _StatusInfo.MFPresente: resultado = verificaStatus(4, 1); break;
                case _StatusInfo.RelGenericoAberto:
                case _StatusInfo.GenericoAberto: resultado = verificaStatus(4, 2); break;
                case _StatusInfo.EmissaoDeComprovanteVinculadoNaoPossivel:
                case _StatusInfo.FiscalErroTransporte: resultado = verificaStatus(4, 3); break;
                case _StatusInfo.DebitoCreditoAberto: resultado = verificaStatus(5, 0); break;
                case _StatusInfo.RegistroTipoTransporteOK: resultado = verificaStatus(5, 1); break;
                case _StatusInfo.RegistroMV9Incompleto:
                case _StatusInfo.MVAberto: resultado = verificaStatus(5, 2); break;
                case _StatusInfo.ComprovanteVinculadoAberto: resultado = verificaStatus(5, 3); break;
                case _StatusInfo.IndexacaoIncorreta: resultado = verificaStatus(6, 1); break;
                case _StatusInfo.IndexacaoOk: resultado = verificaStatus(6, 1); break;
                case _StatusInfo.IndexadoOk: resultado = verificaStatus(6, 2); break;
                case _StatusInfo.TransporteDados: resultado = verificaStatus(6, 3); break;
                case _StatusInfo.DadosClicheRGCompletos: resultado = verificaStatus(7, 3); break;
                case _StatusInfo.DadosClicheRGOk: resultado = verificaStatus(7, 1); break;
                case _StatusInfo.DadosClicheRGRegistrado: resultado = verificaStatus(7, 2); break;
                case _StatusInfo.DadosClicheRGIncompleto: resultado = verificaStatus(7, 3); break;
                case _StatusInfo.Autenticado: resultado = verificaStatus(8, 0); break;
                case _StatusInfo.AguardandoInsercao: resultado = verificaStatus(8, 1); break;
                case _StatusInfo.OutrosProtocolos: resultado = verificaStatus(8, 2); break;
                case _StatusInfo.AtivoIntervencaoTecnica: resultado = verificaStatus(8, 3); break;
                case _StatusInfo.SBCompleto: resultado = verificaStatus(9, 0); break;
                case _StatusInfo.FimProtocolo: resultado = verificaStatus(9, 1); break;
                case _StatusInfo.MemoriaFiscalConectada:
                case _StatusInfo.LinhaBranca: resultado = verificaStatus(9, 2); break;
                case _StatusInfo.MemoriaFiscalNaoSubstituivel: resultado = verificaStatus(9, 3); break;
                case _StatusInfo.Redu03_Z_Incompleta: resultado = verificaStatus(10, 0); break;
                case _StatusInfo.Redu03_ZOk: resultado = verificaStatus(10, 1); break;
                case _StatusInfo.Redu03_ZRegistrada: resultado = verificaStatus(10, 2); break;
                case _StatusInfo.Redu03_ZDados: resultado = verificaStatus(10, 3); break;
                case _StatusInfo.RegistroCopiaOk: resultado = verificaStatus(11, 0); break;
                case _StatusInfo.CNFNaoTotalizadoComprovanteDebCred: resultado = verificaStatus(11, 2); break;
                case _StatusInfo.CNFTotalizadoComprovanteDebCred: resultado = verificaStatus(11, 3); break;
                case _StatusInfo.LinhaMarcacaoOk: resultado = verificaStatus(12, 0); break;
                case _StatusInfo.CabecalhoOk: resultado = verificaStatus(12, 1); break;
                case _StatusInfo.MemoriaFiscalGrafada: resultado = verificaStatus(12, 2); break;
                case _StatusInfo.PedeImpressaoConvenio: resultado = verificaStatus(12, 3); break;
                case _StatusInfo.ModoDemonstracao: resultado = verificaStatus(13, 0); break;
                case _StatusInfo.DebitoCredito_EmitidoComSucesso: resultado = verificaStatus(13, 1); break;
                case _StatusInfo.DebitoCredito_ComDesconto: resultado = verificaStatus(13, 2); break;
                case _StatusInfo.ItemAcrescentado: resultado = verificaStatus(13, 3); break;
                case _StatusInfo.RodapeOk: resultado = verificaStatus(14, 0); break;
                case _StatusInfo.AssinaturaDigitalCNPJ: resultado = verificaStatus(14, 1); break;
                case _StatusInfo.AssinaturaDigitalCPF: resultado = verificaStatus(14, 2); break;
                case _StatusInfo.AssinaturaDigitalOk: resultado = verificaStatus(14, 3); break;
            }
            return resultado;
        }
        public void LerStatus()
        {
            try
            {
                // Row 0 is set to zero and rows 1 to 14 are filled so that Bits[r, b] equals
                // verificaStatus(r, b), which takes 56 separate status queries. An exception stops
                // the filling: rows already done keep their new values and the rest keep their old
                // ones.
                Bits[0, 0] = 0;
                Bits[0, 1] = 0;
                Bits[0, 2] = 0;
                Bits[0, 3] = 0;

                Bits[1, 0] = verificaStatus(1, 0);
                Bits[1, 1] = verificaStatus(1, 1);
                Bits[1, 2] = verificaStatus(1, 2);
                Bits[1, 3] = verificaStatus(1, 3);

                Bits[2, 0] = verificaStatus(2, 0);
                Bits[2, 1] = verificaStatus(2, 1);
                Bits[2, 2] = verificaStatus(2, 2);
                Bits[2, 3] = verificaStatus(2, 3);

                Bits[3, 0] = verificaStatus(3, 0);
                Bits[3, 1] = verificaStatus(3, 1);
                Bits[3, 2] = verificaStatus(3, 2);
                Bits[3, 3] = verificaStatus(3, 3);

                Bits[4, 0] = verificaStatus(4, 0);
                Bits[4, 1] = verificaStatus(4, 1);
                Bits[4, 2] = verificaStatus(4, 2);
                Bits[4, 3] = verificaStatus(4, 3);

                Bits[5, 0] = verificaStatus(5, 0);
                Bits[5, 1] = verificaStatus(5, 1);
                Bits[5, 2] = verificaStatus(5, 2);
                Bits[5, 3] = verificaStatus(5, 3);

                Bits[6, 0] = verificaStatus(6, 0);
                Bits[6, 1] = verificaStatus(6, 1);
                Bits[6, 2] = verificaStatus(6, 2);
                Bits[6, 3] = verificaStatus(6, 3);

                Bits[7, 0] = verificaStatus(7, 0);
                Bits[7, 1] = verificaStatus(7, 1);
                Bits[7, 2] = verificaStatus(7, 2);
                Bits[7, 3] = verificaStatus(7, 3);

                Bits[8, 0] = verificaStatus(8, 0);
                Bits[8, 1] = verificaStatus(8, 1);
                Bits[8, 2] = verificaStatus(8, 2);
                Bits[8, 3] = verificaStatus(8, 3);

                Bits[9, 0] = verificaStatus(9, 0);
                Bits[9, 1] = verificaStatus(9, 1);
                Bits[9, 2] = verificaStatus(9, 2);
                Bits[9, 3] = verificaStatus(9, 3);

                Bits[10, 0] = verificaStatus(10, 0);
                Bits[10, 1] = verificaStatus(10, 1);
                Bits[10, 2] = verificaStatus(10, 2);
                Bits[10, 3] = verificaStatus(10, 3);

                Bits[11, 0] = verificaStatus(11, 0);
                Bits[11, 1] = verificaStatus(11, 1);
                Bits[11, 2] = verificaStatus(11, 2);
                Bits[11, 3] = verificaStatus(11, 3);

                Bits[12, 0] = verificaStatus(12, 0);
                Bits[12, 1] = verificaStatus(12, 1);
                Bits[12, 2] = verificaStatus(12, 2);
                Bits[12, 3] = verificaStatus(12, 3);

                Bits[13, 0] = verificaStatus(13, 0);
                Bits[13, 1] = verificaStatus(13, 1);
                Bits[13, 2] = verificaStatus(13, 2);
                Bits[13, 3] = verificaStatus(13, 3);

                Bits[14, 0] = verificaStatus(14, 0);
                Bits[14, 1] = verificaStatus(14, 1);
                Bits[14, 2] = verificaStatus(14, 2);
                Bits[14, 3] = verificaStatus(14, 3);
            }
            catch (Exception)
            {
                ExibeErro("Falha ao obter status da impressora, a mesma pode estar desligada ou fora de comunicação");
            }
        }

        /// <summary>
        /// Answers one kind of status per call. ECF_Status and Relatorio_Gerencial_Status read a
        /// one-character reply: for ECF_Status anything but "0" means Imprimindo_Cupom_Fiscal,
        /// while for Relatorio_Gerencial_Status only "4" does. When that read fails, RetornoStatus
        /// stays as the caller set it and false is returned. The three flag-based kinds assign
        /// RetornoStatus and return true unless a status query throws.
        /// </summary>
        public override bool KCMS_LerStatus(_Status Status, ref _RetornoStatus RetornoStatus)
        {
            bool res = false;
            try
            {
                if (Status == _Status.ECF_Status)
                {
                    // The buffer is one character wide; Trim removes the space left when the reply
                    // is blank, so a blank reply counts as not "0".
                    string status = new string(' ', 1);

                    try { res = ReturnDaruma("rStatusImpressora_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("57", ref status)); }
                    catch (Exception ex) { ExibeErro("Erro ao retornar status do Cupom Fiscal"); }

                    if (res)
                    {
                        if (status.Trim() != "0")
                            RetornoStatus = _RetornoStatus.Imprimindo_Cupom_Fiscal;
                        else
                            RetornoStatus = _RetornoStatus.Livre;
                    }
                }
                else if (Status == _Status.Relatorio_Gerencial_Status)
                {
                    string status = new string(' ', 1);

                    try { res = ReturnDaruma("rStatusImpressora_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("57", ref status)); }
                    catch (Exception ex) { ExibeErro("Erro ao retornar status do Relatorio Gerencial"); }

                    if (res)
                    {
                        if (status.Trim() == "4")
                            RetornoStatus = _RetornoStatus.Imprimindo_Cupom_Fiscal;
                        else
                            RetornoStatus = _RetornoStatus.Livre;
                    }
                }
                else if (Status == _Status.acresEMDesconto)
                {
                    // EstadoNormal is tested first, then MFPresente; the first flag found set
                    // decides, and with neither set the result is Imprimindo_PosCupom_Fiscal. Each
                    // retornaInfo call queries the printer again.
                    if (retornaInfo(_StatusInfo.EstadoNormal) == 1)
                        RetornoStatus = _RetornoStatus.Imprimindo_PosCupom_Gerencial;
                    else if (retornaInfo(_StatusInfo.MFPresente) == 1)
                        RetornoStatus = _RetornoStatus.Livre_PosCupom;
                    else
                        RetornoStatus = _RetornoStatus.Imprimindo_PosCupom_Fiscal;
                    res = true;
                }
                else if (Status == _Status.PapelStatus)
                {
                    // A RelGenericoAberto bit of 0 sets PapelAcabando here, and a bit of 1 sets
                    // PapelOk.
                    if (retornaInfo(_StatusInfo.RelGenericoAberto) == 0)
                        RetornoStatus = _RetornoStatus.PapelAcabando;
                    else
                        RetornoStatus = _RetornoStatus.PapelOk;
                    res = true;
                }
                else if (Status == _Status.GavetaStatus)
                {
                    // The drawer state comes from the ComprovanteVinculadoAberto bit: 1 gives
                    // Gaveta_Aberta and 0 gives Gaveta_Fechada.
                    if (retornaInfo(_StatusInfo.ComprovanteVinculadoAberto) == 1)
                        RetornoStatus = _RetornoStatus.Gaveta_Aberta;
                    else
                        RetornoStatus = _RetornoStatus.Gaveta_Fechada;
                    res = true;
                }
            }
            catch { ExibeErro("Erro ao ler Status da Impressora"); }
            return res;
        }

        /// <summary>
        /// Reads one value, but only after a successful ECF_Status read; otherwise Valor is left
        /// untouched and false is returned. After that check Valor is zeroed, so a failed value
        /// read gives 0 with false.
        /// </summary>
        public override bool KCMS_LerValor(_TipoValor TipoValor, ref decimal Valor)
        {
            bool res = false;
            try
            {
                _RetornoStatus RETS = _RetornoStatus.ErroComunicacao;

                if (KCMS_LerStatus(_Status.ECF_Status, ref RETS))
                {
                    Valor = 0;
                    if (TipoValor == _TipoValor.Numero_do_Cupom)
                    {
                        string strArg = new String('0', 6);

                        Utils.Sleep(1);

                        try
                        {
                            // The assignment inside the condition makes res the verdict of this
                            // read. The number is also copied into Var.UltimoCupom.NrCupom, which
                            // KCMS_AbrirCupom then sets again.
                            if (res = ReturnDaruma("Daruma_FI_NumeroCupom", DarumaFramework.rRetornarInformacao_ECF_Daruma("26", ref strArg)))
                            {
                                Valor = Convert.ToDecimal(strArg);
                                Var.UltimoCupom.NrCupom = Convert.ToInt32(Valor);
                            }
                        }
                        catch (Exception ex) { ExibeErro("Erro ao retornar número do Cupom Fiscal"); }

                    }
                    if (TipoValor == _TipoValor.SubTotal)
                    {
                        string strArg = new String('0', 12);
                        try
                        {
                            // The 12-digit reply is read as hundredths: "000000012345" gives
                            // 123.45. Convert.ToDecimal throws on non-digit text, and the inner
                            // catch logs it.
                            if (res = ReturnDaruma("rCFSubtotalr_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("47", ref strArg)))
                                Valor = Convert.ToDecimal(strArg) / 100;
                        }
                        catch (Exception ex) { ExibeErro("Erro ao retornar valor do SubTotal"); }
                    }
                    if (TipoValor == _TipoValor.Troco)
                    {
                        string strArg = new String('0', 13);
                        try
                        {
                            // The same hundredths rule applies to the 13-character change reply.
                            if (res = ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("63", ref strArg)))
                                Valor = Convert.ToDecimal(strArg) / 100;
                        }
                        catch (Exception ex) { ExibeErro("Erro ao retornar valor do Troco"); }
                    }

                }
            }
            catch { ExibeErro("Erro ao ler valores do Cupom Fiscal"); }
            return res;
        }
        #endregion

        #region "Metodos Operacionais"

        /// <summary>
        /// Returns false without any printer call.
        /// </summary>
        public override bool KCMS_FecharPorta(string Mensagem)
        {
            return false;
        }
        public override bool KCMS_AbrirGaveta()
        {
            bool resultado = true;

            try
            {
                resultado = ReturnDaruma("eAbrirGaveta_ECF_Daruma", DarumaFramework.eAbrirGaveta_ECF_Daruma());
            }
            catch (Exception ex)
            {
                ExibeErro("Erro ao tentar abrir a gaveta");
            }
            return resultado;
        }
        public override bool KCMS_VerificaPapel(ref _RetornoStatus statusPapel)
        {
            try
            {
                statusPapel = _RetornoStatus.Imprimindo_PosCupom_Fiscal;

                if (KCMS_LerStatus(_Status.acresEMDesconto, ref statusPapel))
                    return true;

                return false;
            }
            catch (Exception ex)
            {
                return true;
            }
        }
        /// <summary>
        /// Delegates with an empty address.
        /// </summary>
        public override bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial)
        {
            return KCMS_IdentificaConsumidor(CNPJ_CPF, RazaoSocial, "");
        }

        /// <summary>
        /// Only stores the values, cut to 20, 30 and 79 characters. Nothing reaches the printer
        /// until KCMS_FecharCupom, which sends them and then clears them, or
        /// KCMS_AbrirRecebimentoNaoFiscal, which sends them without clearing. A null argument makes
        /// SetTamanho throw, and the method returns false.
        /// </summary>
        public override bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial, string Endereco)
        {
            try
            {
                Consumidor.Cpf_Cnpj = SetTamanho(CNPJ_CPF, 20);
                Consumidor.Nome = SetTamanho(RazaoSocial, 30);
                Consumidor.Endereco = SetTamanho(Endereco, 79);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Starts a coupon with fresh payment lists, and the printer status read must succeed
        /// first. If the open call fails but KCMS_LerStatus reports a fiscal coupon already in
        /// progress, that coupon is taken over and its number returned, so both paths return true.
        /// The number comes from KCMS_LerValor; if that read fails, NrCupom is 0.
        /// </summary>
        public override bool KCMS_AbrirCupom(ref int NrCupom)
        {
            bool resultado = false;
            try
            {
                // New lists replace the old ones, so after this KCMS_EmitirDocVinculado can no
                // longer find the previous coupon's card payment.
                Var.UltimoCupom.FormaPGTO = new List<int>();
                Var.UltimoCupom.Valor = new List<decimal>();

                StringBuilder bit = new StringBuilder(16);
                if (ReturnDaruma("rStatusImpressora_ECF_Daruma", DarumaFramework.rStatusImpressora_ECF_Daruma(bit)))
                {
                    if (ReturnDaruma("iCFAbrirPadrao_ECF_Daruma", DarumaFramework.iCFAbrirPadrao_ECF_Daruma()))
                    {

                        decimal Valor = 0;
                        // Resetting VinculadoAberto keeps KCMS_EmitirRelatGerencial from trying to
                        // close a linked document marked open by an earlier coupon.
                        Var.VinculadoAberto = false;
                        KCMS_LerValor(_TipoValor.Numero_do_Cupom, ref Valor);
                        NrCupom = Convert.ToInt32(Valor);
                        Var.UltimoCupom.NrCupom = NrCupom;
                        resultado = true;
                    }
                    else
                    {
                        // RetS starts as Livre, so a failed status read also leaves the method
                        // returning false.
                        _RetornoStatus RetS = _RetornoStatus.Livre;
                        if (KCMS_LerStatus(_Status.ECF_Status, ref RetS))
                        {
                            if (RetS == _RetornoStatus.Imprimindo_Cupom_Fiscal)
                            {
                                decimal Valor = 0;
                                Var.VinculadoAberto = false;
                                KCMS_LerValor(_TipoValor.Numero_do_Cupom, ref Valor);
                                NrCupom = Convert.ToInt32(Valor);
                                Var.UltimoCupom.NrCupom = NrCupom;
                                resultado = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { ExibeErro("Erro ao Abrir Cupom Fiscal"); }
            return resultado;
        }

        public override bool KCMS_CancelarItem(int NrItem)
        {
            bool resultado = false;
            try
            {
                // 0 cancels the last item. Other numbers are sent as text cut to three characters,
                // so 1234 becomes "123".
                if (NrItem == 0)
                    resultado = ReturnDaruma("iCFCancelarUltimoItem_ECF_Daruma", DarumaFramework.iCFCancelarUltimoItem_ECF_Daruma());
                else
                {
                    string Item = SetTamanho(NrItem.ToString(), 3);
                    resultado = ReturnDaruma("iCFCancelarItem_ECF_Daruma", DarumaFramework.iCFCancelarItem_ECF_Daruma(Item));
                }

            }
            catch (Exception ex) { ExibeErro("Não foi possível cancelar o item, não existe item para cancelar ou ja foi cancelado."); }

            return resultado;
        }


        public override bool KCMS_FechamentoEspecial()
        {
            bool resultado = false;
            try
            {

                // Sends the same cancel call as KCMS_CancelarCupom.
                resultado = ReturnDaruma("iCFCancelar_ECF_Daruma", DarumaFramework.iCFCancelar_ECF_Daruma());
            }
            catch (Exception ex) { ExibeErro("Não foi possível fechar o CF, CF não esta aberto ou não estou em jornada fiscal."); }
            return resultado;
        }

        public override bool KCMS_TotalizarCupom(decimal VlrCompra, decimal VlrAdicional)
        {
            bool resultado = false;
            try
            {
                string Sinal = "";
                char FormaAcrescimo = '$';

                // A negative VlrAdicional becomes a discount "D$", and zero or a positive value a
                // surcharge "A$". Only VlrAdicional is sent.
                if (VlrAdicional < 0) Sinal = "D"; else Sinal = "A";
                Sinal = Sinal + FormaAcrescimo;

                // The absolute value is formatted as "0.00", cut to 11 characters and the period
                // removed: -1.50 gives "1.50" and then "150" where the culture's separator is a
                // period.
                string Vlr = SetTamanho(Math.Abs(VlrAdicional).ToString("0.00"), 11);
                Vlr = Vlr.Replace(".", "");
                Thread.Sleep(10);
                resultado = ReturnDaruma("iCFTotalizarCupom_ECF_Daruma", DarumaFramework.iCFTotalizarCupom_ECF_Daruma(Sinal, Vlr));

                // A failed totalization is noted in Log and retried once after another 10 ms; the
                // second verdict is returned.
                if (!resultado)
                {
                    Log.Save("Entrou na 2ª tentativa da função iCFTotalizarCupom_ECF_Daruma");
                    Thread.Sleep(10);
                    resultado = ReturnDaruma("iCFTotalizarCupom_ECF_Daruma", DarumaFramework.iCFTotalizarCupom_ECF_Daruma(Sinal, Vlr));
                }
            }
            catch (Exception ex) { ExibeErro("Não foi possível totalizar o CF, CF não está aberto ou não estou em jornada fiscal."); }
            return resultado;
        }

        public override bool KCMS_PagandoCupom(decimal VlrPago, int FormaPGTO)
        {
            bool resultado = false;
            try
            {
                // The payment is recorded before the printer call, so it stays in the lists even
                // when both attempts fail. KCMS_EmitirDocVinculado reads these lists by index.
                Var.UltimoCupom.FormaPGTO.Add(FormaPGTO);
                Var.UltimoCupom.Valor.Add(VlrPago);

                // The amount goes as "0.00" text of at most 13 characters, and the name comes from
                // ConvertFormaPGTO cut to 20, so code 4 sends "Cartao".
                string Vlr = SetTamanho(VlrPago.ToString("0.00"), 13);
                string Forma = SetTamanho(ConvertFormaPGTO(FormaPGTO), 20);
                string Adicional = "";

                Thread.Sleep(10);
                resultado = ReturnDaruma("iCFEfetuarPagamento_ECF_Daruma", DarumaFramework.iCFEfetuarPagamento_ECF_Daruma(Forma, Vlr, Adicional));

                if (!resultado)
                {
                    Log.Save("Entrou na 2ª Tentativa da função Daruma_FI_EfetuaFormaPagamento");
                    Thread.Sleep(10);
                    resultado = ReturnDaruma("iCFEfetuarPagamento_ECF_Daruma", DarumaFramework.iCFEfetuarPagamento_ECF_Daruma(Forma, Vlr, Adicional));
                }
            }
            catch (Exception ex) { ExibeErro("Não foi possível efetuar o Pagamento do CF, CF não está aberto ou ainda não foi Totalizado."); }

            return resultado;
        }

        public override bool KCMS_FecharCupom(List<string> MensagemPromocional)
        {
            bool resultado = false;
            try
            {
                string Msg = "";
                string Tipo = "0";

                // The closing message is KCMS_getInfoSup's text followed by each non-blank
                // promotional line with "\n". The message is cut to 384 characters as a whole, so
                // the last lines are lost first.
                Msg += base.KCMS_getInfoSup();

                for (int i = 0; i < MensagemPromocional.Count; i++)
                {
                    if (MensagemPromocional[i] != null && MensagemPromocional[i].Trim() != "")
                    {
                        Msg = Msg + MensagemPromocional[i] + "\n";
                    }
                }

                Msg = SetTamanho(Msg, 384);

                Thread.Sleep(10);
                // The consumer is identified only when a document number was stored. Its verdict
                // is overwritten by the closing call, so a failed identification does not change
                // the return value.
                if (Consumidor.Cpf_Cnpj != "")
                {
                    resultado = ReturnDaruma("iCFIdentificarConsumidor_ECF_Daruma", DarumaFramework.iCFIdentificarConsumidor_ECF_Daruma(Consumidor.Nome, Consumidor.Endereco, Consumidor.Cpf_Cnpj));
                }
                // Cleared before the closing call, so the next coupon starts without a consumer
                // even when closing fails.
                Consumidor.Cpf_Cnpj = "";
                Consumidor.Nome = "";
                Consumidor.Endereco = "";
                // Tipo "0" and Msg go to the closing call, which is retried once after 10 ms.
                resultado = ReturnDaruma("iCFEncerrar_ECF_Daruma", DarumaFramework.iCFEncerrar_ECF_Daruma(Tipo, Msg));

                if (!resultado)
                {
                    Log.Save("Entrou da 2ª tentativa da função Daruma_FI_TerminaFechamentoCupom");
                    Thread.Sleep(10);
                    resultado = ReturnDaruma("iCFEncerrar_ECF_Daruma", DarumaFramework.iCFEncerrar_ECF_Daruma(Tipo, Msg));
                }
            }
            catch (Exception ex) { ExibeErro("Não foi possível Finalizar o CF, CF não está aberto ou não está Pago."); }

            return resultado;
        }
        public override bool KCMS_CancelarCupom()
        {
            bool resultado = false;
            try
            {
                // Cancels the fiscal coupon; KCMS_FechamentoEspecial sends the same call.
                resultado = ReturnDaruma("iCFCancelar_ECF_Daruma", DarumaFramework.iCFCancelar_ECF_Daruma());
            }
            catch { ExibeErro("Não foi possível cancelar o CF, CF não está aberto ou não estou em Jornada Fiscal."); }
            return resultado;
        }

        public override bool KCMS_CancelarCupomNF()
        {
            bool resultado = false;
            try
            {
                resultado = ReturnDaruma("iCNFCancelar_ECF_Daruma", DarumaFramework.iCNFCancelar_ECF_Daruma());
            }
            catch { ExibeErro("Não foi possível cancelar o cupom não fiscal."); }

            return resultado;
        }

        /// <summary>
        /// Builds the MapaResumo from the index 140 reply, which must be read successfully. The
        /// three reads after it for the ECF number, a 20-character field and a counter do not have
        /// their verdicts checked.
        /// </summary>
        public override bool KCMS_MapaResumo(ref MapaResumo MP)
        {
            bool resultado = false;
            try
            {
                // 1164 characters size the buffer for the whole reply, and the slices below
                // consume exactly 1164 characters in total.
                string RegQueryValue = new string(' ', 1164);
                string Unid = "0.".PadRight(2 + Cfg.NrCasasVlrUnit, '0');

                resultado = ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("140", ref RegQueryValue));

                if (resultado == true)
                {
                    string nrECF = new string('0', 3);
                    string moeda = new string('0', 20);
                    string nroCupom = new string('0', 6);
                    try { DarumaFramework.rRetornarInformacao_ECF_Daruma("107", ref nrECF); }
                    catch (Exception ex) { ExibeErro("Erro ao obter o Numero do ECF em KCMS_MapaResumo"); }

                    try { DarumaFramework.rRetornarInformacao_ECF_Daruma("77", ref moeda); }
                    catch (Exception) { ExibeErro("Erro ao obter o Numero de SERIE em KCMS_MapaResumo"); }

                    try { DarumaFramework.rRetornarInformacao_ECF_Daruma("27", ref nroCupom); }
                    catch (Exception) { }

                    string strA = RegQueryValue;
                    string strDataMovimento = new string(' ', 8);
                    string strGTFinal = new string(' ', 18);
                    string strGTInicial = new string(' ', 18);
                    string strDescontoICMS = new string(' ', 14);
                    string strDescontoISSQN = new string(' ', 14);
                    string strCancelamentoICMS = new string(' ', 14);
                    string strCancelamentoISSQN = new string(' ', 14);
                    string strAcrescimoICMS = new string(' ', 14);
                    string strAcrescimoISSQN = new string(' ', 14);
                    string strT = new string(' ', 224);
                    string strF1 = new string(' ', 14);
                    string strF2 = new string(' ', 14);
                    string strI1 = new string(' ', 14);
                    string strI2 = new string(' ', 14);
                    string strN1 = new string(' ', 14);
                    string strN2 = new string(' ', 14);
                    string strFS1 = new string(' ', 14);
                    string strFS2 = new string(' ', 14);
                    string strIS1 = new string(' ', 14);
                    string strIS2 = new string(' ', 14);
                    string strNS1 = new string(' ', 14);
                    string strNS2 = new string(' ', 14);
                    string strNaoFis = new string(' ', 280);
                    string strDescontoNaoFiscal = new string(' ', 14);
                    string strCancelamentoNaoFiscal = new string(' ', 14);
                    string strAcrescimoNaoFiscal = new string(' ', 14);
                    string strAliquotas = new string(' ', 80);
                    string strCRZ = new string(' ', 4);
                    string strCRO = new string(' ', 4);
                    string strAq15 = new string(' ', 4);
                    string strCOOFinal = new string(' ', 6);
                    string strAq17 = new string(' ', 6);
                    string strAq18 = new string(' ', 6);
                    string strAq19 = new string(' ', 6);
                    string strAq20 = new string(' ', 6);
                    string strAq21 = new string(' ', 6);
                    string strAq22 = new string(' ', 6);
                    string aq20 = new string(' ', 4);
                    string aq21 = new string(' ', 4);
                    string aq22 = new string(' ', 4);
                    string aq23 = new string(' ', 4);
                    string aq24 = new string(' ', 4);
                    string aq25 = new string(' ', 4);
                    string aq26 = new string(' ', 4);
                    string strAq28 = new string(' ', 80);
                    string strAq27 = new string(' ', 80);

                    // Each slice takes the next field off the front of strA, so the order and
                    // lengths fix the offsets. The first nine fields use 8 + 18 + 18 + 6 × 14 =
                    // 128 characters, which is why strT starts at 128, the offset
                    // KCMS_retornaTotalizadoresUltimaRZ uses for valoresAliquotas.
                    slice(ref strA, ref strDataMovimento, 1, 8, false, true);
                    slice(ref strA, ref strGTFinal, 1, 18, false, true);
                    slice(ref strA, ref strGTInicial, 1, 18, false, true);
                    slice(ref strA, ref strDescontoICMS, 1, 14, false, true);
                    slice(ref strA, ref strDescontoISSQN, 1, 14, false, true);
                    slice(ref strA, ref strCancelamentoICMS, 1, 14, false, true);
                    slice(ref strA, ref strCancelamentoISSQN, 1, 14, false, true);
                    slice(ref strA, ref strAcrescimoICMS, 1, 14, false, true);
                    slice(ref strA, ref strAcrescimoISSQN, 1, 14, false, true);
                    // strT holds 16 values of 14 characters, one per rate entry, which
                    // calculaAliquota reads back by index.
                    slice(ref strA, ref strT, 1, 224, false, true);
                    slice(ref strA, ref strF1, 1, 14, false, true);
                    slice(ref strA, ref strF2, 1, 14, false, true);
                    slice(ref strA, ref strI1, 1, 14, false, true);
                    slice(ref strA, ref strI2, 1, 14, false, true);
                    slice(ref strA, ref strN1, 1, 14, false, true);
                    slice(ref strA, ref strN2, 1, 14, false, true);
                    slice(ref strA, ref strFS1, 1, 14, false, true);
                    slice(ref strA, ref strFS2, 1, 14, false, true);
                    slice(ref strA, ref strIS1, 1, 14, false, true);
                    slice(ref strA, ref strIS2, 1, 14, false, true);
                    slice(ref strA, ref strNS1, 1, 14, false, true);
                    slice(ref strA, ref strNS2, 1, 14, false, true);
                    // strNaoFis starts at 520 and spans 20 values of 14 characters, ending at 799.
                    slice(ref strA, ref strNaoFis, 1, 280, false, true);
                    slice(ref strA, ref strDescontoNaoFiscal, 1, 14, false, true);
                    slice(ref strA, ref strCancelamentoNaoFiscal, 1, 14, false, true);
                    slice(ref strA, ref strAcrescimoNaoFiscal, 1, 14, false, true);
                    // strAliquotas holds 16 entries of 5 characters each (1 type digit and 4 rate
                    // digits) and starts at offset 842. This matches tiposAliquotas in
                    // KCMS_retornaTotalizadoresUltimaRZ.
                    slice(ref strA, ref strAliquotas, 1, 80, false, true);
                    // strAliquotas ends at 922, so strCRZ sits at 922, strCRO at 926 and
                    // strCOOFinal at 934. The last two 80-character fields end at 1164.
                    slice(ref strA, ref strCRZ, 1, 4, false, true);
                    slice(ref strA, ref strCRO, 1, 4, false, true);
                    slice(ref strA, ref strAq15, 1, 4, false, true);
                    slice(ref strA, ref strCOOFinal, 1, 6, false, true);
                    slice(ref strA, ref strAq17, 1, 6, false, true);
                    slice(ref strA, ref strAq18, 1, 6, false, true);
                    slice(ref strA, ref strAq19, 1, 6, false, true);
                    slice(ref strA, ref strAq20, 1, 6, false, true);
                    slice(ref strA, ref strAq21, 1, 6, false, true);
                    slice(ref strA, ref strAq22, 1, 6, false, true);
                    slice(ref strA, ref aq20, 1, 4, false, true);
                    slice(ref strA, ref aq21, 1, 4, false, true);
                    slice(ref strA, ref aq22, 1, 4, false, true);
                    slice(ref strA, ref aq23, 1, 4, false, true);
                    slice(ref strA, ref aq24, 1, 4, false, true);
                    slice(ref strA, ref aq25, 1, 4, false, true);
                    slice(ref strA, ref aq26, 1, 4, false, true);
                    slice(ref strA, ref strAq28, 1, 80, false, true);
                    slice(ref strA, ref strAq27, 1, 80, false, true);
                    
                    const int tam = 14;
                    decimal totalNaoFiscal = 0;
                    int x = 0;
                    string strTotalizador;
                    decimal valor;
                    // Sums the 20 non-fiscal totalizers in 14-character steps: 0, 14, ... 266. The
                    // loop stops at the end of strNaoFis, 280 characters.
                    for (x = 0; x < strNaoFis.Length; x += tam)
                    {
                        strTotalizador = strNaoFis.Substring(x, tam);
                        valor = strTotalizador.ToDecimalOrDefault(2);

                        totalNaoFiscal += valor;
                    }
                    
                    decimal gtFinal = strGTFinal.ToDecimalOrDefault(2);
                    decimal gtInicial = strGTInicial.ToDecimalOrDefault(2);
                    decimal cancelamentoICMS = strCancelamentoICMS.ToDecimalOrDefault(2);
                    decimal cancelamentoISSQN = strCancelamentoISSQN.ToDecimalOrDefault(2);
                    decimal acrescimoICMS = strAcrescimoICMS.ToDecimalOrDefault(2);
                    decimal descontoICMS = strDescontoICMS.ToDecimalOrDefault(2);
                    decimal descontoISSQN = strDescontoISSQN.ToDecimalOrDefault(2);
                    decimal acrescimoNaoFiscal = strAcrescimoNaoFiscal.ToDecimalOrDefault(2);
                    decimal descontoNaoFiscal = strDescontoNaoFiscal.ToDecimalOrDefault(2);
                    decimal cancelamentoNaoFiscal = strCancelamentoNaoFiscal.ToDecimalOrDefault(2);

                    // vendaBruta is the final grand total minus the initial one, and the base of
                    // vendaLiquida. For example, 1000.00 - 50.00 = 950.00.
                    decimal vendaBruta = gtFinal - gtInicial;
                    decimal cancelamentos = cancelamentoICMS + cancelamentoISSQN;
                    decimal descontos = descontoICMS + descontoISSQN;

                    // Subtracts descontoICMS and descontoISSQN one by one, which is the same as
                    // subtracting descontos. Example: 950 - (300+100) - 20 - 30 = 500.
                    decimal vendaLiquida = vendaBruta - cancelamentos - descontoICMS - descontoISSQN;

                    decimal isentoI1 = getValor(strI1);
                    decimal naoIncidenciaN1 = getValor(strN1);
                    decimal substituicaoF1 = getValor(strF1);
                    // aliq01 to aliq16 are the values of entries 0 to 15 of strT. A non-numeric
                    // rate entry in strAliquotas makes calculaAliquota throw, which ends the
                    // method with false.
                    decimal aliq01 = calculaAliquota(0, strAliquotas, strT);
                    decimal aliq02 = calculaAliquota(1, strAliquotas, strT);
                    decimal aliq03 = calculaAliquota(2, strAliquotas, strT);
                    decimal aliq04 = calculaAliquota(3, strAliquotas, strT);
                    decimal aliq05 = calculaAliquota(4, strAliquotas, strT);
                    decimal aliq06 = calculaAliquota(5, strAliquotas, strT);
                    decimal aliq07 = calculaAliquota(6, strAliquotas, strT);
                    decimal aliq08 = calculaAliquota(7, strAliquotas, strT);
                    decimal aliq09 = calculaAliquota(8, strAliquotas, strT);
                    decimal aliq10 = calculaAliquota(9, strAliquotas, strT);
                    decimal aliq11 = calculaAliquota(10, strAliquotas, strT);
                    decimal aliq12 = calculaAliquota(11, strAliquotas, strT);
                    decimal aliq13 = calculaAliquota(12, strAliquotas, strT);
                    decimal aliq14 = calculaAliquota(13, strAliquotas, strT);
                    decimal aliq15 = calculaAliquota(14, strAliquotas, strT);
                    decimal aliq16 = calculaAliquota(15, strAliquotas, strT);
                                        
                    DateTime Data = new DateTime();
                    try//Converte para data..
                    {
                        // The 8 date characters get slashes after positions 2 and 4, giving the
                        // pattern xx/xx/xxxx, parsed under the current culture. On failure, Data
                        // keeps DateTime's default value and the map is still filled.
                        Data = Convert.ToDateTime(strDataMovimento.Insert(2, "/").Insert(5, "/"));
                    }
                    catch (Exception ex) { Log.Save("Erro ao converter a data de movimento da redução Z (" + strDataMovimento + ") para datetime", ex); }
                    // Hands the parsed reduction Z fields to the map. A non-numeric nrECF,
                    // strCRO, strCRZ, nroCupom, strCOOFinal or aq22 makes Convert.ToInt32 throw; the
                    // outer catch then logs the error and returns the false set before the parse,
                    // not the true from the read.
                    resultado = MP.PreencheMapaResumo(Data, Convert.ToInt32(nrECF), Convert.ToInt32(strCRO), Convert.ToInt32(strCRZ), Convert.ToInt32(nroCupom), Convert.ToInt32(strCOOFinal), Convert.ToInt32(aq22),
                        gtInicial, gtFinal, vendaBruta, cancelamentos, descontos, vendaLiquida, isentoI1, naoIncidenciaN1, substituicaoF1, aliq01, aliq02, aliq03, aliq04, aliq05, aliq06, aliq07,
                        aliq08, aliq09, aliq10, aliq11, aliq12, aliq13, aliq14, aliq15, aliq16, acrescimoICMS, totalNaoFiscal, acrescimoNaoFiscal, descontoNaoFiscal, cancelamentoNaoFiscal);
                }
            }
            catch (Exception ex) { ExibeErro("Erro ao emitir o Mapa Resumo"); }
            return resultado;
        }

        /// <summary>
        /// Prints a management report. First any linked document marked open is closed; then the
        /// one-character index 57 reply is read, and any value other than "0" triggers another
        /// close call. Relatorio_Gerencial opens the default report, and any other enum name is
        /// sent with underscores replaced by spaces. Lines print until one fails, and the report is
        /// closed only if every line succeeded.
        /// </summary>
        public override bool KCMS_EmitirRelatGerencial(enmTipoRelGerencial tipoRel, List<string> Linhas)
        {
            bool res = false;
            try
            {
                StringBuilder bit = new StringBuilder(16);

                // If this status read fails, nothing is printed and false is returned.
                if (ReturnDaruma("rStatusImpressora_ECF_Daruma", DarumaFramework.rStatusImpressora_ECF_Daruma(bit)))
                {
                    if (Var.VinculadoAberto)
                    {
                        Utils.Sleep(1);
                        res = ReturnDaruma("iCCDFechar_ECF_Daruma", DarumaFramework.iCCDFechar_ECF_Daruma());
                        if (res)
                            Var.VinculadoAberto = false;

                    }
                    string status = " ";

                    res = ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("57", ref status));

                    // This close runs even when VinculadoAberto was false, and the open call below
                    // overwrites its verdict.
                    if (res && status != "0")
                    {
                        Utils.Sleep(1);
                        res = ReturnDaruma("iCCDFechar_ECF_Daruma", DarumaFramework.iCCDFechar_ECF_Daruma());
                    }

                    // Opening replaces res, so the outcome of the close calls above does not stop
                    // the report.
                    if (tipoRel == enmTipoRelGerencial.Relatorio_Gerencial)
                        res = ReturnDaruma("iRGAbrirPadrao_ECF_Daruma", DarumaFramework.iRGAbrirPadrao_ECF_Daruma());
                    else
                        res = ReturnDaruma("iRGAbrir_ECF_Daruma", DarumaFramework.iRGAbrir_ECF_Daruma(tipoRel.ToString().Replace("_", " ")));

                    if (res == true)
                    {

                        string linha = "";

                        for (int i = 0; i < Linhas.Count; i++)
                        {
                            try
                            {
                                // Null and empty lines are skipped, not printed as blank lines. An
                                // exception on one line is swallowed, and the loop goes on with
                                // res unchanged.
                                if (Linhas[i] != null)
                                {
                                    if (Linhas[i] != "")
                                    {
                                        linha = Linhas[i];

                                        res = ReturnDaruma("iRGImprimirTexto_ECF_Daruma", DarumaFramework.iRGImprimirTexto_ECF_Daruma(linha));

                                        if (res == false)
                                        {
                                            ExibeErro("Erro ao Emitir a Linha" + linha + " no Relatório Gerencial");
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex) { }
                        }

                    }

                    // res here is the verdict of the last printed line, or of the open call when
                    // no line was printed, so an empty list still opens and closes an empty
                    // report.
                    if (res == true)
                    {
                        res = ReturnDaruma("iRGFechar_ECF_Daruma", DarumaFramework.iRGFechar_ECF_Daruma());
                        if (res)
                        {
                            Var.VinculadoAberto = false;
                        }
                    }
                }

            }
            catch (Exception ex){ ExibeErro("Erro ao emitir o relatório Gerencial"); }
            return res;
        }

        public override bool KCMS_EmitirRelatGerencial(List<string> linhas)
        {
            return KCMS_EmitirRelatGerencial(enmTipoRelGerencial.Relatorio_Gerencial, linhas);
        }
        #endregion

        #region "Comprovantes Não Fiscais"

        public override bool KCMS_Suprimento(decimal Valor)
        {

            bool res = false;
            try
            {

                // Sends a cash supply of Valor as "0.00" text cut to 14 characters, with no extra
                // text.
                string Vlr = SetTamanho(Valor.ToString("0.00"), 14);
                string Forma = SetTamanho(ConvertFormaPGTO(1), 16);

                string Adicional = "";

                res = ReturnDaruma("iSuprimento_ECF_Daruma", DarumaFramework.iSuprimento_ECF_Daruma(Vlr, Adicional));
            }
            catch (Exception ex) { ExibeErro("Erro ao imprimir o Suprimento"); }
            return res;
        }
        public override bool KCMS_Sangria(decimal Valor)
        {
            bool resultado = false;
            try
            {
                // Same pattern as the supply, with the value cut to 11 characters.
                string Vlr = SetTamanho(Valor.ToString("0.00"), 11);
                string Adicional = "";
                resultado = ReturnDaruma("iSangria_ECF_Daruma", DarumaFramework.iSangria_ECF_Daruma(Vlr, Adicional));
            }
            catch (Exception ex) { ExibeErro("Erro ao imprimir a Sangria"); }
            return resultado;
        }
        public override bool KCMS_LeituraX()
        {
            bool resultado = false;
            try
            {
                resultado = ReturnDaruma("iLeituraX_ECF_Daruma", DarumaFramework.iLeituraX_ECF_Daruma());
            }
            catch (Exception ex) { ExibeErro("Erro ao emitir a Leitura X"); }

            return resultado;
        }

        /// <summary>
        /// Uses non-fiscal totalizer "3" and program payment code "1". ConvertFormaPGTO turns that
        /// code into "Dinheiro" before it is looked up in the printer's list.
        /// </summary>
        public override bool KCMS_ContraVale(decimal Valor)
        {
            return this.KCMS_ContraVale(Valor, "3", "1", "CONTRA VALE");
        }

        /// <summary>
        /// Runs a whole non-fiscal receipt: open, receive Valor on indiceTotalizador, totalize with
        /// a zero discount, pay with the looked-up form, and close with msgAdicional. Each step
        /// runs only if the one before succeeded. Only the full sequence returns true, and a failed
        /// step logs which step stopped.
        /// </summary>
        private bool KCMS_ContraVale(decimal Valor, string indiceTotalizador, string indiceFormaPagto, string msgAdicional = "")
        {
            try
            {

                // indiceFormaPagto is the program's code of the payment form, or the form's name.
                // The payment index is found by matching the name against the printer's list, not
                // by using indiceFormaPagto directly.
                int codFormaPagto;
                string formaPagto = int.TryParse(indiceFormaPagto, out codFormaPagto) ? this.ConvertFormaPGTO(codFormaPagto) : indiceFormaPagto;
                // Example: with the printer list "Dinheiro;Cheque;Outros", code "1" becomes
                // "Dinheiro" and id "1". A name missing from the list gives "3", the Outros
                // position, or "5" when there is no Outros entry.
                string id = this.ConvertFormaPGTOToID(formaPagto).ToString();
                bool resultado = false;

                resultado = ReturnDaruma("iCNFAbrirPadrao_ECF_Daruma", DarumaFramework.iCNFAbrirPadrao_ECF_Daruma());
                if (resultado)
                {
                    // Valor is sent as "0.00" text, and the same text is paid below, so the amount
                    // received and the amount paid match.
                    resultado = ReturnDaruma("iCNFReceberSemDesc_ECF_Daruma", DarumaFramework.iCNFReceberSemDesc_ECF_Daruma(indiceTotalizador, Valor.ToString("0.00")));
                    if (resultado)
                    {
                        // "D$" with "0" totalizes with a zero discount, leaving the total at
                        // Valor.
                        resultado = ReturnDaruma("iCNFTotalizarComprovante_ECF_Daruma", DarumaFramework.iCNFTotalizarComprovante_ECF_Daruma("D$", "0"));
                        if (resultado)
                        {
                            resultado = ReturnDaruma("iCNFReceberSemDesc_ECF_Daruma", DarumaFramework.iCNFEfetuarPagamento_ECF_Daruma(id, Valor.ToString("0.00"), msgAdicional));
                            if (resultado)
                            {
                                // Closing sends msgAdicional as the receipt message; the public
                                // overloads pass either "CONTRA VALE" or an empty string.
                                resultado = ReturnDaruma("iCNFEncerrar_ECF_Daruma", DarumaFramework.iCNFEncerrar_ECF_Daruma(msgAdicional));
                                if (resultado)
                                    return true;
                                else
                                    ExibeErro("Erro ao Encerrar o Comprovante Não-Fiscal");
                            }
                            else
                                ExibeErro("Erro ao efetuar  o Pagamento do Comprovante Não-Fiscal");

                        }
                        else
                            ExibeErro("Erro ao efetuar a totalização do Comprovante Não-Fiscal");
                    }
                    else
                        ExibeErro("Erro ao receber Item no Comprovante Não-Fiscal");
                }
                else
                {
                    // When opening fails, these calls try to bring a receipt already in progress
                    // to its end: totalize, pay, close. All their results are overwritten and the
                    // method still returns false.
                    resultado = ReturnDaruma("iCNFTotalizarComprovante_ECF_Daruma", DarumaFramework.iCNFTotalizarComprovante_ECF_Daruma("D$", "0"));
                    // This path pays with form "1" and the fixed text "CONTRA VALE+", whatever
                    // indiceFormaPagto was.
                    resultado = ReturnDaruma("iCNFReceberSemDesc_ECF_Daruma", DarumaFramework.iCNFEfetuarPagamento_ECF_Daruma("1", Valor.ToString("0.00"), "CONTRA VALE+"));
                    resultado = ReturnDaruma("iCNFEncerrar_ECF_Daruma", DarumaFramework.iCNFEncerrar_ECF_Daruma());
                }
            }
            catch (Exception ex) { ExibeErro("Erro ao emitir o contra vale"); }


            return false;
        }

        #endregion

        #region "Reducoes" 
        /// <summary>
        /// Generates the NFP file for the single day DtMovto into a DARUMA folder under the current
        /// working directory. It then records in Cfg.ArqNfpLocal a file whose name starts with
        /// "DR". A failure to create the folder returns false without a log entry.
        /// </summary>
        public override bool KCMS_Nfp(DateTime DtMovto)
        {
            try
            {
                string checkPath = Directory.GetCurrentDirectory() + @"\DARUMA";

                try
                {
                    //Cria pasta para salvar os arquivos da NFP
                    if (!Directory.Exists(checkPath))
                    {
                        Directory.CreateDirectory(checkPath);
                    }
                }
                catch (Exception ex) { return false; }

                // The same ddMMyyyy date is sent as start and end, so the report covers one day.
                if (ReturnDaruma("rGerarRelatorio_ECF_Daruma", DarumaFramework.rGerarRelatorio_ECF_Daruma("NFP", "DATAM", DtMovto.ToString("ddMMyyyy"), DtMovto.ToString("ddMMyyyy"))))
                {
                    if (checkPath != "")
                    {
                        // Adds a trailing backslash before listing the folder.
                        checkPath = (checkPath[checkPath.Length - 1] == '\\' ? checkPath : checkPath + "\\");
                        string[] files = System.IO.Directory.GetFiles(checkPath);
                        foreach (string file in files)
                        {
                            // When several files start with "DR", the last one returned by
                            // Directory.GetFiles wins, and GetFiles guarantees no order. When none
                            // match, Cfg.ArqNfpLocal keeps its earlier value and true is still
                            // returned.
                            if (Path.GetFileName(file).StartsWith("DR"))
                            {
                                Cfg.ArqNfpLocal = file;
                            }
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex) { ExibeErro("Erro ao gerar o arquivo da Nota Fiscal Paulista. Mensagem original : " + ex.Message); return false; }
        }
        /// <summary>
        /// Runs the reduction Z with both wait keys at 1 and a timeout of 900, then restores 0, 0
        /// and 30, the values DefinirModoRegistroDaruma writes. The DataHora argument is replaced
        /// by the printer's own clock and sent as ddMMyy and HHmmss. The return value reflects only
        /// the reduction call, not the filling of the map.
        /// </summary>
        public override bool KCMS_ReducaoZ(DateTime DataHora, ref MapaResumo MP)
        {
            bool resultado = false;
            try
            {
                ReturnDaruma("regAlterarValor_Daruma", DarumaFramework.regAlterarValor_Daruma("ECF\\AguardarImpressao", "1"));
                ReturnDaruma("regAlterarValor_Daruma", DarumaFramework.regAlterarValor_Daruma("ECF\\AguardarBitmapRZ", "1"));
                ReturnDaruma("regAlterarValor_Daruma", DarumaFramework.regAlterarValor_Daruma("ECF\\REDUCAOZ\\TimeOutReducaoZ", "900"));

                // If reading the printer clock fails, KCMS_retornaDataHoraECF returns DateTime's
                // default value, and that value is what gets sent.
                DataHora = KCMS_retornaDataHoraECF();
                string dta = DataHora.ToString("ddMMyy");
                string hra = DataHora.ToString("HHmmss");
                string CooInicial = new String('0', 6);//Atualizado pelo método abaixo.
                // Read before the reduction so it holds the counter as it stood before the
                // reduction. It is assigned after KCMS_MapaResumo, so this value is the one left
                // in MP.CoInicial.
                try { DarumaFramework.rRetornarInformacao_ECF_Daruma("27", ref CooInicial); } catch (Exception) { }

                resultado = ReturnDaruma("iReducaoZ_ECF_Daruma", DarumaFramework.iReducaoZ_ECF_Daruma(dta, hra));

                if (resultado == true)
                {
                    KCMS_MapaResumo(ref MP);
                    MP.CoInicial = Kcms.Class.ConvertValue.ToInt(CooInicial);
                }
                else
                    ExibeErro("Não é possivel emitir a Redução Z");

                // These restores sit inside the try, so an exception earlier in the method leaves
                // the raised values in the registry.
                ReturnDaruma("regAlterarValor_Daruma", DarumaFramework.regAlterarValor_Daruma("ECF\\AguardarImpressao", "0"));
                ReturnDaruma("regAlterarValor_Daruma", DarumaFramework.regAlterarValor_Daruma("ECF\\AguardarBitmapRZ", "0"));
                ReturnDaruma("regAlterarValor_Daruma", DarumaFramework.regAlterarValor_Daruma("ECF\\REDUCAOZ\\TimeOutReducaoZ", "30"));
            }
            catch (Exception ex) { ExibeErro("Erro eo tentar emitir a Redução Z"); }
            return resultado;
        }

        #endregion

        #region "Documeto Vinculado"
        /// <summary>
        /// Returns true without contacting the printer.
        /// </summary>
        public override bool KCMS_AutenticarDocumento(string TextoAutenticacao)
        {
            return true;
        }
        /// <summary>
        /// Returns true without contacting the printer.
        /// </summary>
        public override bool KCMS_ImpressaoDeCheque(string NumeroBanco, string Valor, string Favorecido, string Cidade, string Mensagem)
        {
            return true;
        }


        /// <summary>
        /// Sells one item after checking that the printer is on. The rate code is upper-cased,
        /// converted by ConvertAliquota and checked before anything is sent. A T code needs a
        /// non-empty slot, the I, N and F codes always pass, and any other code is refused with a
        /// logged error.
        /// </summary>
        public override bool KCMS_VenderItem(string Codigo, string Descricao, string Aliquota, decimal Qtde, string Unidade, decimal VlrUntario, decimal VlrDesconto)
        {
            bool resultado = false;

            if (VerificaImpressoraLigada())
            {
                try
                {
                    Aliquota = Kcms.Class.ConvertValue.ToString(Aliquota).ToUpper();
                    // Format strings of 2 + n characters: with NrCasasVlrUnit 2 and NrCasasQtde 3,
                    // the price uses "0.00" and the quantity "0.000", so 1.5 units become "1.500".
                    string formatoUnid = "0.".PadRight(2 + Cfg.NrCasasVlrUnit, '0');
                    string formatoQtde = "0.".PadRight(2 + Cfg.NrCasasQtde, '0');

                    string TipoVlr = "D$";
                    // The discount is sent with type "D$". It and the unit price are cut to 8
                    // characters, the quantity to 7, the code to 14, the unit to 2 and the
                    // description to 233.
                    string PorcVlr = SetTamanho(VlrDesconto.ToString(formatoUnid), 8);
                    string UND = SetTamanho(Unidade, 2);
                    string CODIGO = SetTamanho(Codigo, 14);
                    string DESCRICAO = SetTamanho(Descricao, 233);
                    string QTDE = SetTamanho(Qtde.ToString(formatoQtde), 7);
                    string ALIQUO = ConvertAliquota(Aliquota);
                    string VU = SetTamanho(VlrUntario.ToString(formatoUnid), 8);

                    bool aliquotaProgramada = false;

                    switch (Aliquota)
                    {
                        // Slots are "" only after populaMatrizAliquotas has run. Before
                        // KCMS_AbrirPorta loads them they are null, which is not equal to "" and
                        // so passes this check.
                        case "TA": aliquotaProgramada = RetornaValorAliquota(0) != ""; break;
                        case "TB": aliquotaProgramada = RetornaValorAliquota(1) != ""; break;
                        case "TC": aliquotaProgramada = RetornaValorAliquota(2) != ""; break;
                        case "TD": aliquotaProgramada = RetornaValorAliquota(3) != ""; break;
                        case "TE": aliquotaProgramada = RetornaValorAliquota(4) != ""; break;
                        case "TF": aliquotaProgramada = RetornaValorAliquota(5) != ""; break;
                        case "TG": aliquotaProgramada = RetornaValorAliquota(6) != ""; break;
                        case "TH": aliquotaProgramada = RetornaValorAliquota(7) != ""; break;
                        case "TI": aliquotaProgramada = RetornaValorAliquota(8) != ""; break;
                        case "TJ": aliquotaProgramada = RetornaValorAliquota(9) != ""; break;
                        case "TK": aliquotaProgramada = RetornaValorAliquota(10) != ""; break;
                        case "TL": aliquotaProgramada = RetornaValorAliquota(11) != ""; break;
                        case "TM": aliquotaProgramada = RetornaValorAliquota(12) != ""; break;
                        case "TN": aliquotaProgramada = RetornaValorAliquota(13) != ""; break;
                        case "TO": aliquotaProgramada = RetornaValorAliquota(14) != ""; break;
                        case "TP": aliquotaProgramada = RetornaValorAliquota(15) != ""; break;

                        case "I": aliquotaProgramada = true; break;
                        case "I1": aliquotaProgramada = true; break;
                        case "I2": aliquotaProgramada = true; break;
                        case "N": aliquotaProgramada = true; break;
                        case "N1": aliquotaProgramada = true; break;
                        case "N2": aliquotaProgramada = true; break;
                        case "F": aliquotaProgramada = true; break;
                        case "F1": aliquotaProgramada = true; break;
                        case "F2": aliquotaProgramada = true; break;
                    }

                    if (!aliquotaProgramada)
                    {
                        ExibeErro("Alíquota (Situação tributária) não programada");
                        resultado = false;
                    }
                    else
                    {
                        // Only reached for an accepted code; ALIQUO already holds the printer text
                        // for it.
                        resultado = ReturnDaruma("iCFVender_ECF_Daruma ", DarumaFramework.iCFVender_ECF_Daruma(ALIQUO, QTDE, VU, TipoVlr, PorcVlr, CODIGO, UND, DESCRICAO));
                    }
                }
                catch (Exception ex) { ExibeErro("Erro ao tentar realizar venda, Não é possivel estabelecer comunicação com a Impressora"); }
            }
            else
            {
                ExibeErro("Não é possível estabelecer comunicação com a impressora");
            }
            return resultado;
        }


        /// <summary>
        /// Prints a linked card document for NrCupom. The most recent payment with code 4 in
        /// Var.UltimoCupom supplies the amount; without one, the lines go to a management report
        /// instead. NrParcelas of zero or less is sent as 1. Lines are joined and sent in blocks,
        /// and the document is closed only if the last print succeeded.
        /// </summary>
        public override bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom, int NrParcelas)
        {
            bool res = false;
            try
            {

                NrParcelas = (NrParcelas <= 0 ? 1 : NrParcelas);

                // The caller's number replaces the stored one and is what goes out as COO.
                Var.UltimoCupom.NrCupom = NrCupom;
                // LastIndexOf picks the latest card payment when a coupon had several, and the
                // same index reads the parallel Valor list.
                int idxCartao = Var.UltimoCupom.FormaPGTO.LastIndexOf(4);

                if (idxCartao >= 0)
                {
                    string FormaPGTO = SetTamanho(ConvertFormaPGTO(4), 20);
                    string Valor = SetTamanho(Var.UltimoCupom.Valor[idxCartao].ToString("0.00"), 12);
                    string COO = SetTamanho(Var.UltimoCupom.NrCupom.ToString(), 6);
                    string Parcelas = SetTamanho(NrParcelas.ToString(), 2);
                    // Valor is "0.00" text cut to 12 characters, then the period is removed: 150.5
                    // gives "150.50" and then "15050".
                    Valor = Valor.Replace(".", "");

                    if (res = ReturnDaruma("iCCDAbrirSimplificado_ECF_Daruma", DarumaFramework.iCCDAbrirSimplificado_ECF_Daruma(FormaPGTO, Parcelas, COO, Valor)))
                    {
                        // Marked open as soon as opening succeeds, so a failure while printing
                        // leaves it true for KCMS_EmitirRelatGerencial to close.
                        Var.VinculadoAberto = true;

                        string DocVinculado = "";
                        for (int x = 0; x < Linhas.Count; x++)
                        {
                            if (Kcms.Class.ConvertValue.ToString(Linhas[x]) != "")
                            {
                                string Texto = Kcms.Class.ConvertValue.ToString(Linhas[x], 48);
                                DocVinculado += Texto;
                                // Lines are joined after ConvertValue.ToString(…, 48) and sent
                                // once the block reaches 576 characters (48 × 12). Each block is
                                // cut to 619 characters before sending and also written to
                                // TesteDaruma.TXT.
                                if (DocVinculado.Length >= 48 * 12)
                                {
                                    DocVinculado = SetTamanho(DocVinculado, 619);
                                    Files.Write("TesteDaruma.TXT", "KCMS---------KCMS\r\n" + DocVinculado);
                                    if (!(res = ReturnDaruma("iCCDImprimirTexto_ECF_Daruma", DarumaFramework.iCCDImprimirTexto_ECF_Daruma(DocVinculado))))
                                    {
                                        ExibeErro("Erro ao imprimir a linha : " + Texto);
                                        // After a failed block, the loop breaks with DocVinculado
                                        // still holding that block, so the check below sends it
                                        // once more.
                                        break;
                                    }
                                    DocVinculado = "";
                                    Thread.Sleep(50);
                                }
                            }
                        }
                        // Sends the last partial block. res then holds its verdict, which decides
                        // whether the document is closed.
                        if (DocVinculado != "")
                        {
                            if (!(res = ReturnDaruma("iCCDImprimirTexto_ECF_Daruma", DarumaFramework.iCCDImprimirTexto_ECF_Daruma(DocVinculado))))
                            {
                                ExibeErro("Erro ao imprimir a linha : " + DocVinculado);
                            }
                        }


                        if (res)
                        {
                            res = ReturnDaruma("iCCDFechar_ECF_Daruma", DarumaFramework.iCCDFechar_ECF_Daruma());
                            if (res)
                            {
                                Var.VinculadoAberto = false;
                            }

                        }
                    }
                }
                else
                {
                    // Without a card payment in the current lists, the lines become a default
                    // management report.
                    res = KCMS_EmitirRelatGerencial(Linhas);
                }

            }
            catch (Exception ex) { ExibeErro("Não foi possível emitir Doc. Vinculado "); }
            return res;
        }
        public override bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom)
        {
            return KCMS_EmitirDocVinculado(Linhas, NrCupom, 1);
        }

        /// <summary>
        /// Retorna a lista dos Totalizadores não Fiscáis cadastrados na impressora.
        /// </summary>
        public override List<string> KCMS_GetTotalizadoresNaoFiscais()
        {
            // Reads the non-fiscal totalizer names, splits them on comma or semicolon, and returns
            // each piece trimmed after '\0' is replaced by spaces. The read's verdict is not
            // checked. Example: "Sangria,Suprimento" followed by padding gives "Sangria" and
            // "Suprimento", and a trailing separator adds an empty entry.
            List<string> totNaoFiscais = new List<string>();
            try
            {
                string TotalizadoresString = new String(' ', 300);

                bool res = ReturnDaruma("Daruma_FI_VerificaTotalizadoresNaoFiscais", DarumaFramework.rLerCNF_ECF_Daruma(ref TotalizadoresString));

                string[] arrayTot = new string[0];

                //Confere se a separação de itens é por vírgula ou por ponto e vírgula.
                if (TotalizadoresString.Contains(","))
                    arrayTot = TotalizadoresString.Split(',');
                else
                    arrayTot = TotalizadoresString.Split(';');

                //Apura a lista de totalizadoresNaoFiscais
                for (int i = 0; i < arrayTot.Length; i++)
                {
                    totNaoFiscais.Add(arrayTot[i].Replace('\0', ' ').Trim());
                }
            }
            catch (Exception ex) { ExibeErro("Erro ao recuperar os totalizadores do ECF."); }

            return totNaoFiscais;
        }
        #endregion
        #region " CNF - Recebimentos "

        /// <summary>
        /// Both overloads run the KCMS_ContraVale sequence with the caller's totalizer and payment
        /// form and no extra message.
        /// </summary>
        public override bool KCMS_EmitirRecebimentoNaoFiscal(string indiceTotalizador, decimal valorRecebimento, string formaPagto)
        {
            return this.KCMS_ContraVale(valorRecebimento, indiceTotalizador, formaPagto, "");
        }
        public override bool KCMS_EmitirRecebimentoNaoFiscal(string indiceTotalizador, decimal valorRecebimento, int idFormaPagamento)
        {
            return this.KCMS_ContraVale(valorRecebimento, indiceTotalizador, idFormaPagamento.ToString(), "");
        }

        #endregion

        #region "Leituras de MF"
        /// <summary>
        /// Produces a complete memory reading for a date range. The target path is named from
        /// dd/MM/yyyy dates, while the printer receives ddMMyy. LMFCompleta is set to "1" outside
        /// the try, so its rethrown exception leaves the method. The serial read runs for every
        /// tipoImp. For Impressora it runs again and, on success, RETORNO.TXT is signed through
        /// KCMS_AssinaDigitalmenteEAD and moved to path. Impressora726FAC calls iMFLer_ECF_Daruma
        /// instead.
        /// </summary>
        public override bool KCMS_EmitirLMFC(DateTime dataInicial, DateTime dataFinal, out string caminhoArquivo, enmTipoImpressao tipoImp)
        {
            caminhoArquivo = new string(' ', 100);
            string dtInit = dataInicial.ToString("dd/MM/yyyy");
            string dtFin = dataFinal.ToString("dd/MM/yyyy");

            //Nomear arquivo baseado na data.
            string path = base.getCaminhoArquivo(enmTipoArquivo.LMFC, dtInit, dtFin);
            bool resultado = true;

            dtInit = dataInicial.ToString("ddMMyy");
            dtFin = dataFinal.ToString("ddMMyy");

            //Seta Leitura como Completa - Registry = 1
            tipoImpressaoLMF("1");

            try
            {
                caminhoArquivo = RetornaLocalArquivos();
                // The configured folder plus RETORNO.TXT, after spaces and '\0' are stripped; this
                // is where the file of the serial read is expected.
                caminhoArquivo = caminhoArquivo.Trim().Replace("\0", "") + "RETORNO.TXT";

                resultado &= ReturnDaruma("iMFLerSerial_ECF_Daruma", DarumaFramework.iMFLerSerial_ECF_Daruma(dtInit, dtFin));

                switch (tipoImp)
                {
                    case enmTipoImpressao.Impressora:
                        resultado &= ReturnDaruma("iMFLerSerial_ECF_Daruma", DarumaFramework.iMFLerSerial_ECF_Daruma(dtInit, dtFin));

                        if (resultado)
                        {
                            // File.Move throws if path already exists. The catch logs the
                            // exception with Log.Save, resultado keeps its value from before the
                            // move, and caminhoArquivo still points at RETORNO.TXT.
                            resultado &= base.KCMS_AssinaDigitalmenteEAD(caminhoArquivo);

                            //Move o arquivo para o caminho passado pelo parametro.
                            System.IO.File.Move(caminhoArquivo, path);

                            //Verifica se o movimento para o outro caminho ocorreu e seta o caminho.
                            resultado &= System.IO.File.Exists(path);
                            // Set only after the move, so the caller gets the renamed file's path.
                            caminhoArquivo = path;
                        }
                        break;
                    case enmTipoImpressao.Impressora726FAC:
                        resultado &= ReturnDaruma("iMFLer_ECF_Daruma", DarumaFramework.iMFLer_ECF_Daruma(dtInit, dtFin));
                        break;
                }
            }
            catch (Exception ex) { Log.Save(ex); }
            return resultado;
        }
        /// <summary>
        /// Same sequence as the date overload, with the CRZ strings used unchanged both to name
        /// path and in the printer calls.
        /// </summary>
        public override bool KCMS_EmitirLMFC(string CRZInicial, string CRZFinal, out string caminhoArquivo, enmTipoImpressao tipoImp)
        {
            caminhoArquivo = new string(' ', 100);
            //Nomear arquivo baseado no intervalo de CRZ.
            string path = base.getCaminhoArquivo(enmTipoArquivo.LMFC, CRZInicial, CRZFinal);
            bool resultado = true;

            //Seta Leitura como Completa - Registry = 1
            tipoImpressaoLMF("1");

            try
            {
                caminhoArquivo = RetornaLocalArquivos();
                caminhoArquivo = caminhoArquivo.Trim().Replace("\0", "") + "RETORNO.TXT";

                resultado &= ReturnDaruma("iMFLerSerial_ECF_Daruma", DarumaFramework.iMFLerSerial_ECF_Daruma(CRZInicial, CRZFinal));

                switch (tipoImp)
                {
                    case enmTipoImpressao.Impressora:
                        resultado &= ReturnDaruma("iMFLerSerial_ECF_Daruma", DarumaFramework.iMFLerSerial_ECF_Daruma(CRZInicial, CRZFinal));

                        if (resultado)
                        {
                            resultado &= base.KCMS_AssinaDigitalmenteEAD(caminhoArquivo);

                            //Move o arquivo para o caminho passado pelo parametro.
                            System.IO.File.Move(caminhoArquivo, path);

                            //Verifica se o movimento para o outro caminho ocorreu e seta o caminho.
                            resultado &= System.IO.File.Exists(path);
                            caminhoArquivo = path;
                        }
                        break;
                    case enmTipoImpressao.Impressora726FAC:
                        resultado &= ReturnDaruma("iMFLer_ECF_Daruma", DarumaFramework.iMFLer_ECF_Daruma(CRZInicial, CRZFinal));
                        break;
                }
            }
            catch (Exception ex) { Log.Save(ex); }
            return resultado;
        }
        /// <summary>
        /// Same sequence as KCMS_EmitirLMFC, but LMFCompleta is set to "0" first.
        /// </summary>
        public override bool KCMS_EmitirLMFS(DateTime dataInicial, DateTime dataFinal, out string caminhoArquivo, enmTipoImpressao tipoImp)
        {
            caminhoArquivo = new string(' ', 100);
            bool resultado = true;

            //Nomear Arquivo baseado na data.
            string dtInit = dataInicial.ToString("dd/MM/yyyy");
            string dtFin = dataFinal.ToString("dd/MM/yyyy");

            string path = base.getCaminhoArquivo(enmTipoArquivo.LMFS, dtInit, dtFin);

            dtInit = dataInicial.ToString("ddMMyy");
            dtFin = dataFinal.ToString("ddMMyy");

            //Seta Leitura como Simlificada - Registry = 0
            tipoImpressaoLMF("0");

            try
            {
                caminhoArquivo = RetornaLocalArquivos();
                caminhoArquivo = caminhoArquivo.Trim().Replace("\0", "") + "RETORNO.TXT";


                resultado &= ReturnDaruma("iMFLerSerial_ECF_Daruma", DarumaFramework.iMFLerSerial_ECF_Daruma(dtInit, dtFin));

                switch (tipoImp)
                {
                    case enmTipoImpressao.Impressora:
                        resultado &= ReturnDaruma("iMFLerSerial_ECF_Daruma", DarumaFramework.iMFLerSerial_ECF_Daruma(dtInit, dtFin));

                        if (resultado)
                        {
                            resultado &= base.KCMS_AssinaDigitalmenteEAD(caminhoArquivo);

                            //Move o arquivo para o caminho passado pelo parametro.
                            System.IO.File.Move(caminhoArquivo, path);

                            //Verifica se o movimento para o outro caminho ocorreu e seta o caminho.
                            resultado &= System.IO.File.Exists(path);
                            caminhoArquivo = path;
                        }
                        break;
                    case enmTipoImpressao.Impressora726FAC:
                        resultado &= ReturnDaruma("iMFLer_ECF_Daruma", DarumaFramework.iMFLer_ECF_Daruma(dtInit, dtFin));
                        break;
                }
            }
            catch (Exception ex) { Log.Save(ex); }
            return resultado;
        }

        /// <summary>
        /// Same sequence with CRZ bounds and LMFCompleta "0".
        /// </summary>
        public override bool KCMS_EmitirLMFS(string CRZInicial, string CRZFinal, out string caminhoArquivo, enmTipoImpressao tipoImp)
        {
            caminhoArquivo = new string(' ', 100);
            bool resultado = true;

            //Nomear Arquivo baseado no intervalo de CRZ.
            string path = base.getCaminhoArquivo(enmTipoArquivo.LMFS, CRZInicial, CRZFinal);

            //Seta Leitura como Simlificada - Registry = 0
            tipoImpressaoLMF("0");

            try
            {

                caminhoArquivo = RetornaLocalArquivos();
                caminhoArquivo = caminhoArquivo.Trim().Replace("\0", "") + "RETORNO.TXT";

                resultado &= ReturnDaruma("iMFLerSerial_ECF_Daruma", DarumaFramework.iMFLerSerial_ECF_Daruma(CRZInicial, CRZFinal));

                switch (tipoImp)
                {
                    case enmTipoImpressao.Impressora:
                        resultado &= ReturnDaruma("iMFLerSerial_ECF_Daruma", DarumaFramework.iMFLerSerial_ECF_Daruma(CRZInicial, CRZFinal));

                        if (resultado)
                        {
                            resultado &= base.KCMS_AssinaDigitalmenteEAD(caminhoArquivo);

                            //Move o arquivo para o caminho passado pelo parametro.
                            System.IO.File.Move(caminhoArquivo, path);

                            //Verifica se o movimento para o outro caminho ocorreu e seta o caminho.
                            resultado &= System.IO.File.Exists(path);
                            caminhoArquivo = path;
                        }
                        break;
                    case enmTipoImpressao.Impressora726FAC:
                        resultado &= ReturnDaruma("iMFLer_ECF_Daruma", DarumaFramework.iMFLer_ECF_Daruma(CRZInicial, CRZFinal));
                        break;
                }
            }
            catch (Exception ex) { Log.Save(ex); }
            // Unlike the other three LMF methods, caminhoArquivo is set to path here even when the
            // reading or the move failed.
            caminhoArquivo = path;
            return resultado;
        }
        #endregion
        #region "Daruma KCMS_retornar*"

        /// <summary>
        /// Reads the printer clock as 8 and 6 characters, inserts separators to get xx/xx/xxxx
        /// xx:xx:xx, and parses that under the current culture. A failure returns DateTime's
        /// default value instead of throwing.
        /// </summary>
        public override DateTime KCMS_retornaDataHoraECF()
        {
            try
            {
                string data = new string(' ', 8);
                string hora = new string(' ', 6);

                // The read's verdict is ignored, so a failed read shows up only as a parse
                // failure.
                ReturnDaruma("rDataHoraImpressora_ECF_Daruma", DarumaFramework.rDataHoraImpressora_ECF_Daruma(ref data, ref hora));

                data = data.Insert(2, "/").Insert(5, "/");
                hora = hora.Insert(2, ":").Insert(5, ":");

                return Convert.ToDateTime(data + " " + hora);
            }
            catch (Exception ex) { return new DateTime(); }
        }


        public override DateTime KCMS_retornaDataHoraSB()
        {
            try
            {
                string tempStr = new string(' ', 14);
                ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("85", ref tempStr));
                DateTime result;
                // The 14 characters are cut 2, 2, 4, 2, 2, 2 into the same xx/xx/xxxx xx:xx:xx
                // shape. A shorter reply throws, and the method returns DateTime's default value.
                string str = tempStr.Substring(0, 2) + "/" + tempStr.Substring(2, 2) + "/" + tempStr.Substring(4, 4) + " " + tempStr.Substring(8, 2) + ":" + tempStr.Substring(10, 2) + ":" + tempStr.Substring(12, 2);
                result = Kcms.Class.ConvertValue.ToDateTime(str);
                return result;
            }
            catch (Exception ex)
            {
                return new DateTime();
            }
        }

        public override string KCMS_retornaVersaoSB()
        {
            string tempStr = new string(' ', 6);
            ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("83", ref tempStr));
            // Formats the 6-character reply as xx.xx.xx. There is no try here, so a short reply's
            // ArgumentOutOfRangeException reaches the caller.
            string result = tempStr.Substring(0, 2) + "." + tempStr.Substring(2, 2) + "." + tempStr.Substring(4, 2);
            return result;
        }

        /// <summary>
        /// Retorna o valor total do item atual.
        /// </summary>
        /// <returns>Valor total do item.</returns>
        public override decimal KCMS_retornaValorTotalItem()
        {
            // An 11-character reply read as cents by getValor; the read's verdict is ignored.
            string t = new string(' ', 11);
            ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("59", ref t));
            decimal result = getValor(t);
            return result;
        }

        /// <summary>
        /// Recupera o valor do contador informado.
        /// </summary>
        /// <param name="contador">documento que se deseja recuperar o código.</param>
        /// <returns>Valor do contador referente ao documento informado em Contador.</returns>
        public override string KCMS_retornaContadorAtual(enmContador contador)
        {
            // Each counter has its own reply length, set before the read. A counter without a case
            // returns the initial 6 spaces. The read verdicts are ignored, and the buffer is
            // returned as it stands.
            string RegQueryValue = new string(' ', 6);

            switch (contador)
            {
                case enmContador.DescontoAtual: ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("30", ref RegQueryValue)); break;
                case enmContador.CMV: ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("26", ref RegQueryValue)); break;
                case enmContador.NFnVinc: RegQueryValue = new string(' ', 3); ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("23", ref RegQueryValue)); break;
                case enmContador.NCredNVinc: RegQueryValue = new string(' ', 4); ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("24", ref RegQueryValue)); break;
                case enmContador.Cancelamentos: RegQueryValue = new string(' ', 6); ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("28", ref RegQueryValue)); break;
                case enmContador.CVCDGNF: RegQueryValue = new string(' ', 6); ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("33", ref RegQueryValue)); break;
                // ECR goes through getECR with an 80-space buffer and returns only the first four
                // characters.
                case enmContador.ECR: RegQueryValue = new string(' ', 80); RegQueryValue = getECR(RegQueryValue); break;
                case enmContador.ValPagDin: RegQueryValue = new string(' ', 4); ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("45", ref RegQueryValue)); break;
            }

            return RegQueryValue;
        }

        /// <summary>
        /// Retorna o valor total acumulado no cupom fiscal.
        /// </summary>
        /// <returns>Valor total do cupom.</returns>
        public override decimal KCMS_retornaValorTotalCupom()
        {
            // Same information index as the SubTotal read in KCMS_LerValor, but converted through
            // getValor instead of dividing by 100.
            string t = new string(' ', 12);
            ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("47", ref t));
            decimal result = getValor(t);
            return result;
        }

        /// <summary>
        /// Retorna a lista de todos os Totalizadores desta redução Z.
        /// </summary>
        /// <returns>Lista de Totalizadores de Vendas</returns>
        public override List<stcTotalizador> KCMS_retornaTotalizadoresUltimaRZ()
        {
            // A new list on each call, so earlier results are dropped.
            Totalizadores = new List<stcTotalizador>();

            string RegQueryValue = new string(' ', 1164);

            // The read's verdict is ignored. If the reply is shorter than the offsets below,
            // Substring throws to the caller, since nothing here catches it.
            ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("140", ref RegQueryValue));

            // 842 and 128 are the starts of the 80-character rate types and the 224-character
            // per-rate values, the same offsets the slices of KCMS_MapaResumo reach.
            string tiposAliquotas = RegQueryValue.Substring(842, 80);
            string valoresAliquotas = RegQueryValue.Substring(128, 224);

            getAliquotasTributadas(tiposAliquotas, valoresAliquotas);

            getTotalizadorST_ICMS(RegQueryValue);
            getTotalizadorIsento_ICMS(RegQueryValue);
            getTotalizadorNaoIncidencia_ICMS(RegQueryValue);

            getTotalizadorST_ISSQN(RegQueryValue);
            getTotalizadorIsento_ISSQN(RegQueryValue);
            getTotalizadorNaoIncidencia_ISSQN(RegQueryValue);

            getTotalizadorOperacoesNaoFiscais(RegQueryValue);

            getTotalizadorDesconto_ICMS(RegQueryValue);
            getTotalizadorDesconto_ISSQN(RegQueryValue);

            getTotalizadorAcrescimo_ICMS(RegQueryValue);
            getTotalizadorAcrescimo_ISSQN(RegQueryValue);

            getTotalizadorCancelamento_ICMS(RegQueryValue);
            getTotalizadorCancelamento_ISSQN(RegQueryValue);

            // Totalizadores starts anew on each call, so the list holds only the last Z reduction.
            return Totalizadores;
        }

        /// <summary>
        /// Reads the current movement date as 6 characters. "000000" is taken to mean there is
        /// none, and the date of the last reduction Z is returned instead. Other text gets slashes
        /// to xx/xx/xx and is parsed under the current culture; any failure returns DateTime's
        /// default value.
        /// </summary>
        public override DateTime KCMS_retornaDataMovimentoECF()
        {
            try
            {
                string data = new string('0', 6);

                ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("70", ref data));

                if (data == "000000")
                    return KCMS_retornaDataMovUltimaRedZ();

                data = data.Insert(2, "/").Insert(5, "/");
                return Convert.ToDateTime(data);
            }
            catch (Exception ex) { return new DateTime(); }
        }

        /// <summary>
        /// Retorna a data de movimento gravada na última redução Z.
        /// </summary>
        /// <returns>Data de movimento da última redução Z.</returns>
        public override DateTime KCMS_retornaDataMovUltimaRedZ()
        {
            string RegQueryValue = new string(' ', 1164);
            // DateTime.MinValue is returned when the read fails or the date does not parse, and
            // each case is logged.
            DateTime result = DateTime.MinValue;

            bool res = false;

            try
            {
                res = ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("140", ref RegQueryValue));
                if (res)
                {
                    // The first 8 characters of the index 140 reply, the same field
                    // KCMS_MapaResumo slices as strDataMovimento.
                    string temp = RegQueryValue.Substring(0, 8);
                    temp = temp.Insert(2, "/").Insert(5, "/");
                    result = Convert.ToDateTime(temp);
                }
                else
                    ExibeErro("Erro ao retornar informação, Impressora inoperante");
            }
            catch (Exception ex) { ExibeErro("Erro ao tentar obter data da ultima Redução Z"); }
            return result;
        }

        /// <summary>
        /// Recupera o numero de fabricacao da impressora DARUMA.
        /// </summary>
        public override string KCMS_retornaNrFabricacaoECF()
        {
            // The 20-character buffer is returned untrimmed, whatever the read's verdict.
            string t = new string(' ', 20);
            ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("78", ref t));
            return t;
        }
        public override decimal KCMS_retornaGTAtual()
        {
            string t = new string(' ', 18);
            // 18 characters read as cents by getValor; the read's verdict is ignored.
            ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("1", ref t));
            decimal result = getValor(t);
            return result;
        }
        public override decimal KCMS_retornaGTUltimaRedZ()
        {
            string RegQueryValue = new string(' ', 1164);
            ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("140", ref RegQueryValue));
            // Characters 8 to 25, the field KCMS_MapaResumo slices as strGTFinal.
            string GTFinal = RegQueryValue.Substring(8, 18);
            return getValor(GTFinal);
        }
        public override decimal KCMS_retornaBrutoDiarioUltimaRedZ()
        {
            string RegQueryValue = new string(' ', 1164);
            ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("140", ref RegQueryValue));
            string GTFinal = RegQueryValue.Substring(8, 18);
            decimal TFinal = getValor(GTFinal);
            string GTInicial = RegQueryValue.Substring(26, 18);
            decimal TInicial = getValor(GTInicial);
            // The final minus the initial grand total, read from characters 8 and 26;
            // KCMS_MapaResumo stores the same difference as vendaBruta. Example: 1000.00 - 50.00 =
            // 950.00.
            decimal result = TFinal - TInicial;
            return result;
        }

        public override string KCMS_retornaNrECF()
        {
            // The 3-character reply is returned untrimmed.
            string t = new string(' ', 3);
            ReturnDaruma("rRetornarInformacao_ECF_Daruma", DarumaFramework.rRetornarInformacao_ECF_Daruma("107", ref t));
            return t;
        }
        #endregion
        #region "Daruma"

        /// <summary>
        /// Returns true when the printer fails the on check, with msg set from DLL_Logs.ITReturn.
        /// It returns false when the printer answers, and also when the check throws, in which case
        /// msg stays empty.
        /// </summary>
        public override bool KCMS_ECFInoperante(out string msg)
        {
            bool resultado = false;
            msg = "";

            try
            {
                resultado = ReturnDaruma("rVerificarImpressoraLigada_ECF_Daruma", DarumaFramework.rVerificarImpressoraLigada_ECF_Daruma());

                if (!resultado)
                {
                    msg = DLL_Logs.ITReturn();
                    return true;
                }
            }
            catch (Exception ex) { ExibeErro("Erro ao verificar Emissor de Cupom Fiscal Operante/Inoperante"); }

            return false;
        }

        string Retorna_Separador()
        {
            string QueryRegValue = new string(' ', 50);

            ReturnDaruma("regRetornaValorChave_DarumaFramework", DarumaFramework.regRetornaValorChave_DarumaFramework("ECF", "CaracterSeparador", ref QueryRegValue));

            // The CaracterSeparador value of the ECF section with '\0' removed and trimmed; it can
            // be empty.
            return QueryRegValue.Replace("\0", "").Trim();
        }

        /// <summary>
        /// The separadorDescricao argument is replaced by the configured separator. The description
        /// is padded with spaces or cut to exactly 15 characters, and the separator to exactly 1,
        /// so an empty separator becomes a space. Example: "VENDAS" is sent as "VENDAS" plus 9
        /// spaces. An exception is logged and rethrown.
        /// </summary>
        public override bool KCMS_CadastrarRelatorioGerencial(string descricao, string separadorDescricao)
        {
            try
            {
                string tipoDescricao = "RG";

                separadorDescricao = Retorna_Separador();

                descricao = descricao.PadRight(15).Substring(0, 15);
                separadorDescricao = separadorDescricao.PadRight(1).Substring(0, 1);

                return ReturnDaruma("confCadastrar_ECF_Daruma", DarumaFramework.confCadastrar_ECF_Daruma(tipoDescricao, descricao, separadorDescricao));
            }
            catch (Exception ex)
            {
                ExibeErro("Erro ao cadastrar o Relatório Gerêncial.");
                throw ex;
            }
        }

        public override bool KCMS_LerRG_ECF(out List<string> rgs)
        {
            bool resultado = false;
            string relatorios = new string(' ',300);
            rgs = new List<string>();
            try
            {
                // Its verdict decides whether the reply is split; on failure rgs stays empty.
                resultado = ReturnDaruma("confCadastrar_ECF_Daruma", DarumaFramework.rLerRG_ECF_Daruma(ref relatorios));
                string separadorDescricao = Retorna_Separador();
                
                if (resultado)
                {
                    // Splits on each character of the configured separator. An empty separator
                    // gives an empty array, and String.Split then splits on white space. Every
                    // piece is trimmed, so pieces made only of padding become empty strings.
                    string[] retorno = relatorios.Split(separadorDescricao.ToCharArray());

                    for (int i = 0; i < retorno.Length; i++)
                    {
                        rgs.Add(retorno[i].Trim());
                    }
                }
            }
            catch (Exception ex) 
            { 
                ExibeErro("Erro ao cadastrar o Relatório Gerêncial."); 
            }
            return resultado;
        }

        #endregion

        #region "Recebimento Nao Fiscal"

        /// <summary>
        /// Opens a non-fiscal receipt with the consumer fields stored by KCMS_IdentificaConsumidor.
        /// This method does not clear them, so they remain for the next KCMS_FecharCupom.
        /// </summary>
        public override bool KCMS_AbrirRecebimentoNaoFiscal()
        {
            return ReturnDaruma("iCNFAbrir_ECF_Daruma", DarumaFramework.iCNFAbrir_ECF_Daruma(Consumidor.Cpf_Cnpj, Consumidor.Nome, Consumidor.Endereco));
        }


        /// <summary>
        /// Receives Valor_Recebimento on the given totalizer with a discount or surcharge, then
        /// totalizes with a zero discount. A percentage value is zero-padded on the left to 12
        /// characters, and a fixed value is only cut to 12.
        /// </summary>
        public override bool KCMS_DescontoAcrescimoRecebimentoNaoFiscal(int Indice_do_Totalizador_Nao_Fiscal, enmTipoDescontoAcrescimo Acresc_ou_Desc, enmTipoValorPercentual Tipo_Acresc_Desc, decimal Valor_Acresc_Desc, decimal Valor_Recebimento)
        {
            bool resultado = false;
            int tamanho = 12;
            string valor = Valor_Acresc_Desc.ToString();
            if (Tipo_Acresc_Desc == enmTipoValorPercentual.Percentual)
            {
                // Example: 5.5 is the 3-character text "5.5" and gets nine zeros, giving
                // "0000000005.5" where the separator is a period. Text longer than 12 characters
                // makes the count negative and throws, and nothing here catches it.
                valor = new string('0', tamanho- valor.Length)+Valor_Acresc_Desc;
            }
            else
            {
                valor = SetTamanho(valor, tamanho);
            }
            // The adjustment code is the first letter of the Acresc_ou_Desc enum name followed by
            // "%" or "$", so renaming those enum members changes the text sent.
            string acrescDesc = Acresc_ou_Desc.ToString().Substring(0, 1) + (Tipo_Acresc_Desc == enmTipoValorPercentual.Percentual ? "%" : "$");
            // The received amount is rounded to two places through ConvertValue.ToDecimal and sent
            // in its default text form.
            string str_valor = Kcms.Class.ConvertValue.ToDecimal(Valor_Recebimento, Kcms.Class.enmCalcType.Arredondar, 2).ToString();

            resultado = ReturnDaruma("FIMFD_RecebimentoNaoFiscal", DarumaFramework.iCNFReceber_ECF_Daruma(Indice_do_Totalizador_Nao_Fiscal.ToString(), str_valor, acrescDesc, valor));

            if (resultado)
            {
                // Runs only after the receive succeeded, and the totalize verdict becomes the
                // return value.
                resultado = ReturnDaruma("iCNFTotalizarComprovante_ECF_Daruma", DarumaFramework.iCNFTotalizarComprovante_ECF_Daruma("D$", "0,00"));
            }

            return resultado;
            
        }

        public override bool KCMS_PagarRecebimentoNaoFiscal(string Descricao_da_Forma_Pagamento, decimal Valor_da_Forma_Pagamento, string Texto_Livre)
        {
            // The free text is cut to 84 characters, and the amount goes in its default decimal
            // text.
            Texto_Livre = SetTamanho(Texto_Livre, 84);
            return ReturnDaruma("iCNFEfetuarPagamento_ECF_Daruma", DarumaFramework.iCNFEfetuarPagamento_ECF_Daruma(Descricao_da_Forma_Pagamento, Valor_da_Forma_Pagamento.ToString(), Texto_Livre));
        }

        public override bool KCMS_FecharRecebimentoNaoFiscal(string Mensagem)
        {
            // The message is cut to 619 characters, the same limit used for the linked-document
            // blocks.
            Mensagem = SetTamanho(Mensagem, 619);
            return ReturnDaruma("iCNFEncerrar_ECF_Daruma", DarumaFramework.iCNFEncerrar_ECF_Daruma(Mensagem));
        }

        #endregion

        #endregion
    }
}
