/*
 * Checks the driver's read-only queries and public helpers: the NFP fields it builds when
 * constructed, the counters, totals and fixed identity values it reports around one paid coupon,
 * the summary file of the last Z reduction, and the file, string and number helpers of the
 * concrete driver class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using static IT_ABS.DLL_IMP;

namespace IT_DRFR.Tests
{
    public class InformacoesTests : EcfTest
    {
        [Fact]
        public void Driver_declara_campos_da_NFP_e_carrega_os_valores_salvos()
        {
            // The file must exist before the constructor runs, since the test expects the new
            // driver to read its saved values then; the finally removes it even if construction
            // throws, so later drivers start without it.
            File.WriteAllText("Nfp.xml", "<ArrayOfItemNfp><ItemNfp><Descricao>Bairro</Descricao><Valor>Centro</Valor></ItemNfp>"
                + "<ItemNfp><Descricao>Cep</Descricao><Valor>01001-000</Valor></ItemNfp></ArrayOfItemNfp>");
            try
            {
                ecf = new IT_DRFR();
            }
            finally
            {
                File.Delete("Nfp.xml");
            }

            // Twelve fields are declared whatever the file holds; a field absent from the file,
            // such as Fax, keeps an empty value instead of being dropped.
            Assert.Equal(12, ecf.Nfp.Itens.Count);
            Assert.Equal("Município", ecf.Nfp.Itens[0].Descricao);
            Assert.Equal("Centro", ecf.Nfp.Itens.Find(i => i.Descricao == "Bairro").Valor);
            Assert.Equal("01001-000", ecf.Nfp.Itens.Find(i => i.Descricao == "Cep").Valor);
            Assert.Equal("", ecf.Nfp.Itens.Find(i => i.Descricao == "Fax").Valor);
        }

        [Fact]
        public void Informacoes_da_impressora()
        {
            decimal gt = ecf.KCMS_retornaGTAtual();
            string coo = ecf.KCMS_retornaContadorAtual(enmContador.CMV);
            // One coupon of 6,40 must raise the GT by exactly that amount and the CMV counter by
            // one, and leaves 6,40 as both the last coupon total and the last item total.
            CupomPago(6.4m, 1);

            Assert.Equal(gt + 6.4m, ecf.KCMS_retornaGTAtual());
            Assert.Equal(int.Parse(coo) + 1, int.Parse(ecf.KCMS_retornaContadorAtual(enmContador.CMV)));
            Assert.Equal(6.4m, ecf.KCMS_retornaValorTotalCupom());
            Assert.Equal(6.4m, ecf.KCMS_retornaValorTotalItem());
            Assert.InRange(ecf.KCMS_retornaDataHoraECF(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            Assert.Equal(new DateTime(2015, 6, 1, 10, 30, 0), ecf.KCMS_retornaDataHoraSB());
            Assert.Equal("01.03.00", ecf.KCMS_retornaVersaoSB());
            Assert.Equal(DateTime.Today, ecf.KCMS_retornaDataMovimentoECF());
            Assert.Equal("EM0001BR000000012345", ecf.KCMS_retornaNrFabricacaoECF());
            Assert.Equal("001", ecf.KCMS_retornaNrECF());
            Assert.Equal("0001", ecf.KCMS_retornaContadorAtual(enmContador.ValPagDin));
            Assert.Equal(4, ecf.KCMS_retornaContadorAtual(enmContador.ECR).Length);
        }

        [Fact]
        public void Arquivo_de_resumo_da_ultima_reducao_Z()
        {
            IT_DRFR drfr = (IT_DRFR)ecf;

            drfr.abreResumo();
            drfr.addHeaderResumo("TOTAIS");
            drfr.addLinhaResumo("Venda bruta", "1.234,56");

            // The header sits between 21 dashes on each side, 21 + 6 + 21 = 48; the line pads
            // Venda bruta (11) with 12 dots to 23, adds the colon, then 16 spaces before 1.234,56
            // (8), so it is 48 wide too.
            Assert.Equal(new[] {
                new string('-', 21) + "TOTAIS" + new string('-', 21),
                "Venda bruta............:" + new string(' ', 16) + "1.234,56" },
                File.ReadAllLines("C:/daruma/dadosUltimaReducaoZ.txt"));
        }

        [Fact]
        public void Funcoes_publicas_auxiliares()
        {
            IT_DRFR drfr = (IT_DRFR)ecf;
            string doador = "0123456789", receptor = "";
            Directory.CreateDirectory("apagar");
            File.WriteAllText("apagar/a.tmp", "");
            File.WriteAllText("apagar/b.txt", "");

            drfr.deletaArquivosPorExtensao("apagar", new List<string> { "*.tmp" });
            // slice moves 4 characters starting at the third into the receiver, 2345, and leaves
            // the donor holding only what followed them, so the leading 01 is dropped too.
            drfr.slice(ref doador, ref receptor, 3, 4, false, true);

            Assert.Equal(new[] { "b.txt" }, Array.ConvertAll(Directory.GetFiles("apagar"), Path.GetFileName));
            Assert.Equal("2345", receptor);
            Assert.Equal("6789", doador);
            Assert.Equal("Relatorios/", drfr.getPathRegistro());
            Assert.Equal(123.45m, drfr.calculaAliquota(1, "0180001200", "0000000000010000000000012345"));
            Assert.Equal("12,00", drfr.preConverte("12"));
        }
    }
}
