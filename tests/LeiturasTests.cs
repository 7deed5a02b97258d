/*
 * Exercises the reading and report commands against real sales: X reading, Z reduction and its
 * summary map, the totalizers stored by the last reduction, fiscal memory reports written to a
 * signed file or printed, and the daily NFP file. Most tests issue a Z reduction first so the
 * day's totals hold only what the test itself sells.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using IT_ABS;
using Xunit;
using static IT_ABS.DLL_IMP;

namespace IT_DRFR.Tests
{
    public class LeiturasTests : EcfTest
    {
        [Fact]
        public void Leitura_X()
        {
            CupomPago(2.5m, 1);

            Assert.True(ecf.KCMS_LeituraX());

            Assert.Contains("LEITURA X", Bobina());
        }

        [Fact]
        public void Reducao_Z_e_mapa_resumo_batem_com_as_vendas_do_dia()
        {
            int nrCupom = 0;
            // Zeroes the day so the figures below come only from this test. Traced: 10 at TA plus
            // Leite 2 × 4 = 8 at TB plus Pao 3 gives gross 21; cancelling item 2 removes the 3;
            // the discount of 1 brings net to 21 − 3 − 1 = 17; the supply of 50 counts only as
            // non-fiscal.
            ReducaoZ();
            int primeiro = CupomPago(10, 1);
            ecf.KCMS_AbrirCupom(ref nrCupom);
            ecf.KCMS_VenderItem("002", "Leite", "TB", 2, "UN", 4, 0);
            ecf.KCMS_VenderItem("003", "Pao", "I", 1, "UN", 3, 0);
            ecf.KCMS_CancelarItem(2);
            ecf.KCMS_TotalizarCupom(8, -1);
            ecf.KCMS_PagandoCupom(7, 1);
            ecf.KCMS_FecharCupom(Linhas());
            ecf.KCMS_Suprimento(50);

            MapaResumo mp = ReducaoZ();

            Assert.Equal(DateTime.Today, mp.DataMovimento);
            Assert.Equal(primeiro, mp.CoInicial);
            Assert.Equal(21m, mp.VendaBruta);
            Assert.Equal(3m, mp.Cancelamentos);
            Assert.Equal(1m, mp.Descontos);
            Assert.Equal(17m, mp.VendaLiquida);
            Assert.Equal(new[] { 10m, 8m, 0m }, mp.TotalAliquota.Take(3));
            Assert.Equal(50m, mp.TotalNaoFiscal);
            MapaResumo mesmo = new MapaResumo();
            Assert.True(ecf.KCMS_MapaResumo(ref mesmo));
            // A map read after the reduction must report the same final GT as the one the
            // reduction returned.
            Assert.Equal(mp.GTFinal, mesmo.GTFinal);
            Assert.Contains("REDUCAO Z", Bobina());
        }

        [Fact]
        public void Totalizadores_e_valores_da_ultima_reducao_Z()
        {
            ReducaoZ();
            CupomPago(12, 1);
            ecf.KCMS_Sangria(5);
            decimal gt = ecf.KCMS_retornaGTAtual();
            ReducaoZ();

            var totalizadores = ecf.KCMS_retornaTotalizadoresUltimaRZ();
            // A second read must return as many entries as the first, so reading adds no
            // totalizers.
            Assert.Equal(totalizadores.Count, ecf.KCMS_retornaTotalizadoresUltimaRZ().Count);
            Assert.Equal(12m, totalizadores.Single(t => t.Codigo == "01T1800").Valor);
            Assert.Equal("ICMS 18,00%", totalizadores.Single(t => t.Codigo == "01T1800").Descricao);
            Assert.Equal("04S0500", totalizadores[3].Codigo);
            Assert.Equal(5m, totalizadores.Single(t => t.Codigo == "OPNF").Valor);
            // The GT read before the second reduction must equal the GT it stored, while the gross
            // of 12 leaves out the withdrawal of 5, which shows only under OPNF.
            Assert.Equal(gt, ecf.KCMS_retornaGTUltimaRedZ());
            Assert.Equal(12m, ecf.KCMS_retornaBrutoDiarioUltimaRedZ());
            Assert.Equal(DateTime.Today, ecf.KCMS_retornaDataMovUltimaRedZ());
            Assert.Equal(DateTime.Today, ecf.KCMS_retornaDataMovimentoECF());
        }

        [Fact]
        public void LMFC_por_datas_em_arquivo_assinado_EAD()
        {
            string caminho;
            CupomPago(3, 1);
            ReducaoZ();
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024);
            File.WriteAllText("chave_teste.xml", rsa.ToXmlString(true));
            ecf.Cfg.ArqChaveEAD = "chave_teste.xml";
            // Removing any earlier file for today makes the assertions read the file this call
            // writes.
            File.Delete(ecf.getCaminhoArquivo(enmTipoArquivo.LMFC, DateTime.Today.ToString("dd/MM/yyyy"), DateTime.Today.ToString("dd/MM/yyyy")));

            Assert.True(ecf.KCMS_EmitirLMFC(DateTime.Today, DateTime.Today, out caminho, enmTipoImpressao.Impressora));

            Assert.Equal("LMFC_" + DateTime.Today.ToString("ddMMyyyy") + "_" + DateTime.Today.ToString("ddMMyyyy") + ".txt", Path.GetFileName(caminho));
            string texto = File.ReadAllText(caminho);
            string[] linhas = texto.TrimEnd().Split('\n');
            Assert.Contains("LEITURA DA MEMORIA FISCAL COMPLETA", texto);
            Assert.Contains("T1800", texto);
            string ead = linhas.Last().Trim();
            // The signature covers the text up to and including the newline before the last EAD
            // line; that line is EAD followed by hex pairs, so EAD0AFF would give the bytes 0x0A
            // and 0xFF, checked with MD5 against the generated key.
            byte[] conteudo = Encoding.UTF8.GetBytes(texto.Substring(0, texto.LastIndexOf("\nEAD") + 1));
            byte[] assinatura = Enumerable.Range(0, (ead.Length - 3) / 2).Select(i => Convert.ToByte(ead.Substring(3 + 2 * i, 2), 16)).ToArray();
            Assert.True(rsa.VerifyData(conteudo, "MD5", assinatura));
        }

        [Fact]
        public void LMF_sem_chave_EAD_falha_e_em_papel_imprime()
        {
            string caminho;
            ReducaoZ();
            string crz = ecf.KCMS_retornaContadorAtual(enmContador.ECR);

            // This fresh driver has no EAD key file set, so writing the report fails with a logged
            // reason, while the paper print type succeeds with the same range.
            Assert.False(ecf.KCMS_EmitirLMFS(crz, crz, out caminho, enmTipoImpressao.Impressora));
            Assert.Contains("chave privada EAD", DLL_Logs.ITReturn());

            Assert.True(ecf.KCMS_EmitirLMFS(crz, crz, out caminho, enmTipoImpressao.Impressora726FAC));
            Assert.Contains("LEITURA DA MEMORIA FISCAL SIMPLIFICADA", Bobina());
            Assert.Contains("CRZ " + crz, Bobina());
        }

        [Fact]
        public void Arquivo_da_NFP_do_dia()
        {
            int nrCupom = 0;
            ecf.KCMS_AbrirCupom(ref nrCupom);
            ecf.KCMS_IdentificaConsumidor("987.654.321-00", "Beltrano");
            ecf.KCMS_VenderItem("001", "Arroz", "TA", 1, "UN", 8, 0);
            ecf.KCMS_TotalizarCupom(8, 0);
            ecf.KCMS_PagandoCupom(8, 1);
            ecf.KCMS_FecharCupom(Linhas());

            // The result for tomorrow is not checked; only the call for today must succeed and
            // write the file. Its line holds the six-digit coupon number, the date as ddMMyyyy,
            // the value in pt-BR form and the consumer document, so coupon 42 gives
            // 000042;…;8,00;987.654.321-00.
            ecf.KCMS_Nfp(DateTime.Today.AddDays(1));
            Assert.True(ecf.KCMS_Nfp(DateTime.Today));

            Assert.StartsWith("DR", Path.GetFileName(ecf.Cfg.ArqNfpLocal));
            Assert.Contains(nrCupom.ToString("000000") + ";" + DateTime.Today.ToString("ddMMyyyy") + ";8,00;987.654.321-00", File.ReadAllText(ecf.Cfg.ArqNfpLocal));
        }
    }
}
