/*
 * Defines what a fiscal-printer driver must offer the point-of-sale host. It declares the nested
 * enums, structs and classes used as arguments and results, and four public fields (Bits, Cfg,
 * Consumidor, Nfp) that the host and the driver share. A few concrete helpers are included, and
 * the abstract KCMS_ methods are left for a subclass to supply. The host creates a subclass
 * instance, sets fields such as Cfg before calling methods, and reads queued errors afterwards
 * from DLL_Logs, which KCMS_AssinaDigitalmenteEAD also writes to. The concrete helpers use paths
 * relative to the current directory, so their results depend on where the process has set it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using ClsSerializar;

namespace IT_ABS
{
    /// <summary>
    /// Contrato que o programa de frente de caixa usa para carregar e conduzir um driver de ECF.
    /// </summary>
    public abstract class DLL_IMP
    {
        #region "Tipos"

        /// <summary>
        /// A value type, so an element read from a List&lt;stcTotalizador&gt; such as
        /// KCMS_retornaTotalizadoresUltimaRZ returns is a copy. Changing its fields does not change
        /// the list unless the element is stored back.
        /// </summary>
        public struct stcTotalizador
        {
            public string Descricao;
            public string Codigo;
            public string Tipo;
            public string numTotalizador;
            public decimal Valor;
        }

        /// <summary>
        /// Chooses what KCMS_LerStatus queries; the answer comes back through its ref
        /// _RetornoStatus argument.
        /// </summary>
        public enum _Status { ECF_Status, Relatorio_Gerencial_Status, acresEMDesconto, PapelStatus, GavetaStatus }

        /// <summary>
        /// One answer set shared by KCMS_LerStatus and KCMS_VerificaPapel, mixing document, paper
        /// and drawer states, so a caller must read the value against the query it made.
        /// </summary>
        public enum _RetornoStatus
        {
            Livre, Livre_PosCupom, Imprimindo_Cupom_Fiscal, Imprimindo_PosCupom_Fiscal, Imprimindo_PosCupom_Gerencial,
            PapelOk, PapelAcabando, Gaveta_Aberta, Gaveta_Fechada, ErroComunicacao
        }

        public enum _StatusInfo
        {
            ECFS_Aberto_TampaAberta, FiscalAberto_TampaAberta, NaoFiscalAberto_TampaAberta, GenericoAberto_TampaAberta,
            RelGenericoAberto_TampaAberta, PapelSuficiente, PapelPertoDoFim, PapelInsuficiente, GuilhotinaOK,
            NumeroComprovanteNaoFiscal, ComprovanteNaoFiscalAberto, ComprovanteNaoFiscalCreditoAberto, DadosTransporteProgramados,
            DadosTransporteCPFCNPJProgramados, EstadoNormal, MFPresente, RelGenericoAberto, GenericoAberto,
            EmissaoDeComprovanteVinculadoNaoPossivel, FiscalErroTransporte, DebitoCreditoAberto, RegistroTipoTransporteOK,
            RegistroMV9Incompleto, MVAberto, ComprovanteVinculadoAberto, IndexacaoIncorreta, IndexacaoOk, IndexadoOk,
            TransporteDados, DadosClicheRGCompletos, DadosClicheRGOk, DadosClicheRGRegistrado, DadosClicheRGIncompleto,
            Autenticado, AguardandoInsercao, OutrosProtocolos, AtivoIntervencaoTecnica, SBCompleto, FimProtocolo,
            MemoriaFiscalConectada, LinhaBranca, MemoriaFiscalNaoSubstituivel, Redu03_Z_Incompleta, Redu03_ZOk,
            Redu03_ZRegistrada, Redu03_ZDados, RegistroCopiaOk, CNFNaoTotalizadoComprovanteDebCred,
            CNFTotalizadoComprovanteDebCred, LinhaMarcacaoOk, CabecalhoOk, MemoriaFiscalGrafada, PedeImpressaoConvenio,
            ModoDemonstracao, DebitoCredito_EmitidoComSucesso, DebitoCredito_ComDesconto, ItemAcrescentado, RodapeOk,
            AssinaturaDigitalCNPJ, AssinaturaDigitalCPF, AssinaturaDigitalOk
        }

        /// <summary>
        /// Chooses which figure KCMS_LerValor writes into its ref decimal.
        /// </summary>
        public enum _TipoValor { Numero_do_Cupom, SubTotal, Troco }

        /// <summary>
        /// Argument of KCMS_retornaContadorAtual, which gives the counter back as a string rather
        /// than a number.
        /// </summary>
        public enum enmContador { DescontoAtual, CMV, NFnVinc, NCredNVinc, Cancelamentos, CVCDGNF, ECR, ValPagDin }

        public enum enmTipoImpressao { Impressora, Impressora726FAC }

        /// <summary>
        /// Its member name becomes the prefix of the file name built by getCaminhoArquivo.
        /// </summary>
        public enum enmTipoArquivo { LMFC, LMFS }

        /// <summary>
        /// Used together with enmTipoValorPercentual by KCMS_DescontoAcrescimoRecebimentoNaoFiscal
        /// to say whether the value is an increase or a discount.
        /// </summary>
        public enum enmTipoDescontoAcrescimo { Acrescimo, Desconto }

        public enum enmTipoValorPercentual { Percentual, Valor }

        /// <summary>
        /// Relatórios gerenciais: fora Relatorio_Gerencial (o padrão), o nome com '_' lido como espaço é o
        /// nome do relatório programado no ECF (até 15 caracteres).
        /// </summary>
        public enum enmTipoRelGerencial { Relatorio_Gerencial, Meios_Pagamento }

        /// <summary>
        /// Configurações que o programa de frente de caixa passa ao driver.
        /// </summary>
        public class Configuracao
        {
            /// <summary>
            /// Plain defaults with no validation; the host may overwrite any of them at any time,
            /// and Program.cs sets them by name, as in Cfg.InfoSup;texto.
            /// </summary>
            public int NrCasasVlrUnit = 2;
            public int NrCasasQtde = 3;
            public string ArqNfpLocal = "";
            /// <summary>Texto suplementar do rodapé do cupom.</summary>
            public string InfoSup = "";
            /// <summary>Arquivo da chave privada (RSA, formato XML do .NET) usada na assinatura EAD.</summary>
            public string ArqChaveEAD = "";
        }

        public class DadosConsumidor
        {
            /// <summary>
            /// Defaults are empty strings rather than null, so callers can concatenate these fields
            /// without null checks.
            /// </summary>
            public string Cpf_Cnpj = "";
            public string Nome = "";
            public string Endereco = "";
        }

        /// <summary>
        /// CarregaDadosNfp reads this class with XmlSerializer, which needs it public with a
        /// parameterless constructor. Descricao is the key matched against Nfp.xml, and Valor is
        /// the value taken from it.
        /// </summary>
        public class ItemNfp
        {
            public string Descricao = "";
            public string Valor = "";
        }

        public class DadosNfp
        {
            public List<ItemNfp> Itens = new List<ItemNfp>();

            /// <summary>
            /// Valor stays empty until CarregaDadosNfp runs, and that method fills only items
            /// already in the list, so items must be added first. Duplicate descriptions are kept,
            /// and each duplicate gets the same saved value.
            /// </summary>
            public void AddItem(string descricao)
            {
                Itens.Add(new ItemNfp { Descricao = descricao });
            }
        }

        #endregion

        #region "Variaveis"

        /// <summary>Bits de status do ECF, preenchidos por LerStatus: [digito, bit].</summary>
        public int[,] Bits = new int[15, 4];
        /// <summary>
        /// Created once per instance and never replaced in this class, so code holding a reference
        /// to Cfg, Consumidor or Nfp keeps seeing later changes made through it.
        /// </summary>
        public Configuracao Cfg = new Configuracao();
        public DadosConsumidor Consumidor = new DadosConsumidor();
        public DadosNfp Nfp = new DadosNfp();

        #endregion

        #region "Funcoes"

        /// <summary>
        /// Preenche o valor de cada campo da NFP com o que está salvo em Nfp.xml na pasta atual, quando existe.
        /// </summary>
        public void CarregaDadosNfp()
        {
            // Relative path, resolved against the current directory at the moment of the call;
            // with no file, every Valor keeps what it had.
            if (!File.Exists("Nfp.xml"))
                return;

            // A file that is not a serialized List<ItemNfp> makes XmlSerializer throw, and the
            // exception is not caught here.
            List<ItemNfp> salvos = Serializar.LerXml<List<ItemNfp>>("Nfp.xml");
            foreach (ItemNfp item in Nfp.Itens)
            {
                // Takes the first saved entry whose Descricao matches exactly, with case and
                // spaces counting. Saved entries with no matching item are ignored; an item named
                // "CPF" with a saved entry {CPF, 123} ends with Valor "123".
                ItemNfp salvo = salvos.Find(s => s.Descricao == item.Descricao);
                if (salvo != null)
                    item.Valor = salvo.Valor;
            }
        }

        public string KCMS_getInfoSup()
        {
            // Null and empty both give "", so a caller can append the result unconditionally;
            // otherwise a newline is added, as "Volte sempre" gives "Volte sempre\n".
            return string.IsNullOrEmpty(Cfg.InfoSup) ? "" : Cfg.InfoSup + "\n";
        }

        /// <summary>
        /// Arquivo na pasta atual nomeado pelo tipo e pelo intervalo, ex.: LMFC_01122026_14122026.txt.
        /// </summary>
        public string getCaminhoArquivo(enmTipoArquivo tipo, string inicio, string fim)
        {
            // The enum prints its member name, so LMFC with "01/12/2026" and "14/12/2026" first
            // gives LMFC_01/12/2026_14/12/2026.txt.
            string nome = tipo + "_" + inicio + "_" + fim + ".txt";
            // Characters invalid in file names are removed, not replaced, so only the rest is
            // kept: "1/12/2026" and "11/2/2026" both become 1122026.
            foreach (char c in Path.GetInvalidFileNameChars())
                nome = nome.Replace(c.ToString(), "");
            // Returns an absolute path under the current directory at call time; whether a file
            // already exists there is not checked.
            return Path.Combine(Directory.GetCurrentDirectory(), nome);
        }

        /// <summary>
        /// Acrescenta ao arquivo a última linha "EAD" + assinatura RSA (MD5) do seu conteúdo, em hexadecimal,
        /// feita com a chave privada indicada em Cfg.ArqChaveEAD.
        /// </summary>
        public bool KCMS_AssinaDigitalmenteEAD(string arquivo)
        {
            // Both files must exist. Otherwise the reason is queued in DLL_Logs for the host to
            // read with ITReturn, and the file is left unchanged.
            if (!File.Exists(arquivo) || !File.Exists(Cfg.ArqChaveEAD))
            {
                DLL_Logs.AddErro("Não foi possível assinar o arquivo " + arquivo + ": arquivo ou chave privada EAD não encontrado");
                return false;
            }

            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                // Exceptions from reading or parsing the key file propagate to the caller rather
                // than turning into a false return.
                rsa.FromXmlString(File.ReadAllText(Cfg.ArqChaveEAD));
                // The signature covers the file's bytes as they are before the EAD line is added,
                // so a checker must drop that last line before verifying. Its length equals the
                // key size, for example 128 bytes for a 1024-bit key.
                byte[] assinatura = rsa.SignData(File.ReadAllBytes(arquivo), "MD5");
                // BitConverter gives uppercase hex pairs joined by '-'; removing the dashes leaves
                // two characters per byte, so 128 bytes give 256 characters. A second call appends
                // another EAD line whose signature also covers the first one.
                File.AppendAllText(arquivo, "EAD" + BitConverter.ToString(assinatura).Replace("-", "") + "\r\n");
            }
            return true;
        }

        #endregion

        #region "Metodos do driver"

        /// <summary>
        /// No behavior here; each subclass supplies these. Overloads that share a name differ in
        /// parameter count or types, and that is all the host's reflection uses to pick one.
        /// </summary>
        public abstract bool LeituraStatus();
        public abstract bool KCMS_AbrirPorta(string porta);
        public abstract bool KCMS_LerStatus(_Status Status, ref _RetornoStatus RetornoStatus);
        public abstract bool KCMS_LerValor(_TipoValor TipoValor, ref decimal Valor);
        public abstract bool KCMS_FecharPorta(string Mensagem);
        public abstract bool KCMS_AbrirGaveta();
        public abstract bool KCMS_VerificaPapel(ref _RetornoStatus statusPapel);
        public abstract bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial);
        /// <summary>
        /// Told apart from the two-argument form only by argument count.
        /// </summary>
        public abstract bool KCMS_IdentificaConsumidor(string CNPJ_CPF, string RazaoSocial, string Endereco);
        public abstract bool KCMS_AbrirCupom(ref int NrCupom);
        public abstract bool KCMS_CancelarItem(int NrItem);
        public abstract bool KCMS_FechamentoEspecial();
        public abstract bool KCMS_TotalizarCupom(decimal VlrCompra, decimal VlrAdicional);
        public abstract bool KCMS_PagandoCupom(decimal VlrPago, int FormaPGTO);
        public abstract bool KCMS_FecharCupom(List<string> MensagemPromocional);
        public abstract bool KCMS_CancelarCupom();
        public abstract bool KCMS_CancelarCupomNF();
        /// <summary>
        /// MapaResumo is a class, yet it is passed by ref. An implementation may fill the caller's
        /// object, for example with PreencheMapaResumo, or assign a new one; the same holds for
        /// KCMS_ReducaoZ.
        /// </summary>
        public abstract bool KCMS_MapaResumo(ref MapaResumo MP);
        public abstract bool KCMS_EmitirRelatGerencial(enmTipoRelGerencial tipoRel, List<string> Linhas);
        public abstract bool KCMS_EmitirRelatGerencial(List<string> linhas);
        public abstract bool KCMS_Suprimento(decimal Valor);
        public abstract bool KCMS_Sangria(decimal Valor);
        public abstract bool KCMS_LeituraX();
        public abstract bool KCMS_ContraVale(decimal Valor);
        public abstract bool KCMS_Nfp(DateTime DtMovto);
        public abstract bool KCMS_ReducaoZ(DateTime DataHora, ref MapaResumo MP);
        public abstract bool KCMS_AutenticarDocumento(string TextoAutenticacao);
        public abstract bool KCMS_ImpressaoDeCheque(string NumeroBanco, string Valor, string Favorecido, string Cidade, string Mensagem);
        public abstract bool KCMS_VenderItem(string Codigo, string Descricao, string Aliquota, decimal Qtde, string Unidade, decimal VlrUntario, decimal VlrDesconto);
        public abstract bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom, int NrParcelas);
        public abstract bool KCMS_EmitirDocVinculado(List<string> Linhas, int NrCupom);
        public abstract List<string> KCMS_GetTotalizadoresNaoFiscais();
        /// <summary>
        /// Has the same parameter count as the next overload. Program.cs tries the form with fewer
        /// string parameters first, so a last argument such as 3 binds to the int form, and only
        /// text that fails to convert falls back to this one.
        /// </summary>
        public abstract bool KCMS_EmitirRecebimentoNaoFiscal(string indiceTotalizador, decimal valorRecebimento, string formaPagto);
        public abstract bool KCMS_EmitirRecebimentoNaoFiscal(string indiceTotalizador, decimal valorRecebimento, int idFormaPagamento);
        /// <summary>
        /// The DateTime and string forms have equal counts, and the host tries this DateTime form
        /// first. So 01/12/2026 binds here, while a counter such as 0001 fails the dd/MM/yyyy parse
        /// and goes to the string form.
        /// </summary>
        public abstract bool KCMS_EmitirLMFC(DateTime dataInicial, DateTime dataFinal, out string caminhoArquivo, enmTipoImpressao tipoImp);
        public abstract bool KCMS_EmitirLMFC(string CRZInicial, string CRZFinal, out string caminhoArquivo, enmTipoImpressao tipoImp);
        public abstract bool KCMS_EmitirLMFS(DateTime dataInicial, DateTime dataFinal, out string caminhoArquivo, enmTipoImpressao tipoImp);
        public abstract bool KCMS_EmitirLMFS(string CRZInicial, string CRZFinal, out string caminhoArquivo, enmTipoImpressao tipoImp);
        public abstract DateTime KCMS_retornaDataHoraECF();
        public abstract DateTime KCMS_retornaDataHoraSB();
        public abstract string KCMS_retornaVersaoSB();
        public abstract decimal KCMS_retornaValorTotalItem();
        public abstract string KCMS_retornaContadorAtual(enmContador contador);
        public abstract decimal KCMS_retornaValorTotalCupom();
        public abstract List<stcTotalizador> KCMS_retornaTotalizadoresUltimaRZ();
        public abstract DateTime KCMS_retornaDataMovimentoECF();
        public abstract DateTime KCMS_retornaDataMovUltimaRedZ();
        public abstract string KCMS_retornaNrFabricacaoECF();
        public abstract decimal KCMS_retornaGTAtual();
        public abstract decimal KCMS_retornaGTUltimaRedZ();
        public abstract decimal KCMS_retornaBrutoDiarioUltimaRedZ();
        public abstract string KCMS_retornaNrECF();
        public abstract bool KCMS_ECFInoperante(out string msg);
        public abstract bool KCMS_CadastrarRelatorioGerencial(string descricao, string separadorDescricao);
        public abstract bool KCMS_LerRG_ECF(out List<string> rgs);
        public abstract bool KCMS_AbrirRecebimentoNaoFiscal();
        public abstract bool KCMS_DescontoAcrescimoRecebimentoNaoFiscal(int Indice_do_Totalizador_Nao_Fiscal, enmTipoDescontoAcrescimo Acresc_ou_Desc, enmTipoValorPercentual Tipo_Acresc_Desc, decimal Valor_Acresc_Desc, decimal Valor_Recebimento);
        public abstract bool KCMS_PagarRecebimentoNaoFiscal(string Descricao_da_Forma_Pagamento, decimal Valor_da_Forma_Pagamento, string Texto_Livre);
        public abstract bool KCMS_FecharRecebimentoNaoFiscal(string Mensagem);

        #endregion
    }
}
