/*
 * xUnit facts that drive the shared `ecf` object from the `EcfTest` base through the fiscal coupon
 * flow. The flow opens a coupon, sells items, totalizes, pays, closes, cancels and emits linked
 * documents. The tests check return flags, status and value reads, counters, the message left in
 * `DLL_Logs.ITReturn()` and the text returned by `Bobina()`. Each test that sells follows the
 * order `KCMS_AbrirCupom`, `KCMS_VenderItem`, `KCMS_TotalizarCupom`, `KCMS_PagandoCupom`,
 * `KCMS_FecharCupom`, or hands payment to `CupomPago`.
 */
using System.Linq;
using IT_ABS;
using Xunit;
using static IT_ABS.DLL_IMP;

namespace IT_DRFR.Tests
{
    public class CupomTests : EcfTest
    {
        [Fact]
        public void Status_do_ECF_com_cupom_aberto()
        {
            int nrCupom = 0;
            // Starting from `ErroComunicacao` means the `Livre` assertion only passes if the read
            // really overwrote `status`.
            _RetornoStatus status = _RetornoStatus.ErroComunicacao;
            Assert.True(ecf.KCMS_LerStatus(_Status.ECF_Status, ref status));
            Assert.Equal(_RetornoStatus.Livre, status);
            ecf.KCMS_AbrirCupom(ref nrCupom);

            Assert.True(ecf.KCMS_LerStatus(_Status.ECF_Status, ref status));
            Assert.Equal(_RetornoStatus.Imprimindo_Cupom_Fiscal, status);
            Assert.True(ecf.KCMS_LerStatus(_Status.Relatorio_Gerencial_Status, ref status));
            Assert.Equal(_RetornoStatus.Livre, status);
            Assert.True(ecf.KCMS_LerStatus(_Status.PapelStatus, ref status));
            Assert.Equal(_RetornoStatus.PapelOk, status);
            // While the coupon is open, the paper check is expected to report
            // `Imprimindo_PosCupom_Gerencial` rather than `PapelOk`.
            Assert.True(ecf.KCMS_VerificaPapel(ref status));
            Assert.Equal(_RetornoStatus.Imprimindo_PosCupom_Gerencial, status);
            Assert.True(ecf.LeituraStatus());
            Assert.Equal(1, ecf.Bits[1, 1]);
            Assert.Equal(1, ecf.Bits[4, 0]);
            Assert.Equal(0, ecf.Bits[1, 2]);
            ecf.KCMS_CancelarCupom();

            // After cancelling, this read is expected to return `Livre_PosCupom` instead of plain
            // `Livre`.
            Assert.True(ecf.KCMS_LerStatus(_Status.acresEMDesconto, ref status));
            Assert.Equal(_RetornoStatus.Livre_PosCupom, status);
        }

        [Fact]
        public void Valores_do_cupom()
        {
            int nrCupom = 0;
            decimal valor = 0;
            ecf.KCMS_AbrirCupom(ref nrCupom);
            // Two units at 3.5 give the subtotal of 7 checked below.
            ecf.KCMS_VenderItem("001", "Arroz", "TA", 2, "UN", 3.5m, 0);

            Assert.True(ecf.KCMS_LerValor(_TipoValor.SubTotal, ref valor));
            Assert.Equal(7m, valor);
            ecf.KCMS_TotalizarCupom(7, 0);
            // Paying 10 against the total of 7 leaves the change of 3 read after closing.
            ecf.KCMS_PagandoCupom(10, 1);
            ecf.KCMS_FecharCupom(Linhas());
            Assert.True(ecf.KCMS_LerValor(_TipoValor.Troco, ref valor));
            Assert.Equal(3m, valor);
            Assert.True(ecf.KCMS_LerValor(_TipoValor.Numero_do_Cupom, ref valor));
            Assert.Equal(nrCupom, valor);
        }

        [Fact]
        public void Venda_completa_de_cupom_fiscal()
        {
            int nrCupom = 0;
            ecf.Cfg.InfoSup = "Tributos aprox. R$ 1,20";
            Assert.True(ecf.KCMS_AbrirCupom(ref nrCupom));
            Assert.True(ecf.KCMS_IdentificaConsumidor("123.456.789-09", "Fulano"));
            // The lowercase tax code "ta" must be accepted like "TA".
            Assert.True(ecf.KCMS_VenderItem("001", "Arroz", "ta", 2, "UN", 3.5m, 0));
            Assert.True(ecf.KCMS_VenderItem("002", "Leite", "I", 1, "UN", 4, 0.5m));
            Assert.True(ecf.KCMS_VenderItem("003", "Pilha", "F", 1, "UN", 9, 0));
            // This value is the last item alone, the 9 for "Pilha", not the running sum.
            Assert.Equal(9m, ecf.KCMS_retornaValorTotalItem());
            // Cancelling item 3 removes the 9, so the expected coupon total ends at 10.
            Assert.True(ecf.KCMS_CancelarItem(3));
            Assert.True(ecf.KCMS_TotalizarCupom(10.5m, -0.5m));
            Assert.True(ecf.KCMS_PagandoCupom(5, 1));
            // Payments of 5 and 10 total 15 against the total of 10, giving the change of 5
            // asserted at the end.
            Assert.True(ecf.KCMS_PagandoCupom(10, 3));
            Assert.True(ecf.KCMS_FecharCupom(Linhas("Volte sempre", "", "Promoção")));

            string bobina = Bobina();
            Assert.Contains("Arroz", bobina);
            Assert.Contains("I1800", bobina);
            Assert.Contains("CANCELADO ITEM 003", bobina);
            Assert.Contains("CONSUMIDOR: 123.456.789-09 Fulano", bobina);
            // The `InfoSup` text must print directly before the closing lines, and the empty
            // string passed to `Linhas` must leave no blank line between "Volte sempre" and
            // "Promoção".
            Assert.Contains("Tributos aprox. R$ 1,20" + System.Environment.NewLine + "Volte sempre" + System.Environment.NewLine + "Promoção", bobina);
            Assert.Equal(10m, ecf.KCMS_retornaValorTotalCupom());
            decimal troco = 0;
            ecf.KCMS_LerValor(_TipoValor.Troco, ref troco);
            Assert.Equal(5m, troco);
        }

        [Fact]
        public void Venda_recusada_diz_o_motivo()
        {
            int nrCupom = 0, mesmoCupom = 0;
            ecf.KCMS_AbrirCupom(ref nrCupom);

            Assert.False(ecf.KCMS_VenderItem("001", "Arroz", "TE", 1, "UN", 3, 0));
            Assert.Contains("Alíquota (Situação tributária) não programada", DLL_Logs.ITReturn());
            Assert.False(ecf.KCMS_VenderItem("001", "Arroz", "TA", 1, "UN", 0, 0));
            Assert.Contains("Erro 93 => VU ou quantidade em zero", DLL_Logs.ITReturn());
            // Opening again while a coupon is open still succeeds and hands back the same number.
            Assert.True(ecf.KCMS_AbrirCupom(ref mesmoCupom));
            Assert.Equal(nrCupom, mesmoCupom);
            ecf.KCMS_VenderItem("001", "Arroz", "TA", 1, "UN", 3, 0);
            // A discount of 5 on a total of 3 must be refused.
            Assert.False(ecf.KCMS_TotalizarCupom(3, -5));
            Assert.Contains("Erro 117", DLL_Logs.ITReturn());
            // Closing without any payment must fail.
            Assert.False(ecf.KCMS_FecharCupom(Linhas()));
            Assert.Contains("Erro 120", DLL_Logs.ITReturn());
            // Cancelling at the end leaves `ecf` with no open coupon.
            ecf.KCMS_CancelarCupom();
        }

        [Fact]
        public void Cancela_o_cupom_aberto_e_o_ultimo_uma_vez()
        {
            int nrCupom = 0;
            string cancelados = ecf.KCMS_retornaContadorAtual(enmContador.Cancelamentos);
            ecf.KCMS_AbrirCupom(ref nrCupom);
            ecf.KCMS_VenderItem("001", "Arroz", "TA", 1, "UN", 3, 0);

            Assert.True(ecf.KCMS_CancelarCupom());
            // After the open coupon is cancelled, a second coupon is completed so that
            // `KCMS_FechamentoEspecial` has a last coupon to cancel.
            CupomPago(4, 1);
            Assert.True(ecf.KCMS_FechamentoEspecial());
            // A second cancel of the same last coupon must be refused with error 122.
            Assert.False(ecf.KCMS_FechamentoEspecial());

            Assert.Contains("Erro 122", DLL_Logs.ITReturn());
            // The counter grows by 2, one for the open coupon and one for the last coupon.
            Assert.Equal(int.Parse(cancelados) + 2, int.Parse(ecf.KCMS_retornaContadorAtual(enmContador.Cancelamentos)));
            Assert.Contains("CUPOM FISCAL CANCELADO", Bobina());
        }

        [Fact]
        public void Comprovante_vinculado_do_pagamento_com_cartao()
        {
            // Payment method 4 appears as "Cartao" on the linked receipt.
            int nrCupom = CupomPago(35.9m, 4);
            string cdc = ecf.KCMS_retornaContadorAtual(enmContador.NCredNVinc);

            // Thirteen lines are sent, and the last two must appear together at the end.
            Assert.True(ecf.KCMS_EmitirDocVinculado(Linhas(Enumerable.Range(1, 13).Select(i => "Linha " + i).ToArray()), nrCupom));

            Assert.Equal(int.Parse(cdc) + 1, int.Parse(ecf.KCMS_retornaContadorAtual(enmContador.NCredNVinc)));
            Assert.Contains("COMPROVANTE CREDITO OU DEBITO", Bobina());
            Assert.Contains("Cartao 35,90", Bobina());
            Assert.Contains("Linha 12" + System.Environment.NewLine + "Linha 13", Bobina());
        }

        [Fact]
        public void Sem_pagamento_com_cartao_o_vinculado_vira_relatorio_gerencial()
        {
            // With payment method 1 there is no card payment, so the linked text becomes a
            // management report and a different counter rises.
            int nrCupom = CupomPago(10, 1);
            string grg = ecf.KCMS_retornaContadorAtual(enmContador.CVCDGNF);

            Assert.True(ecf.KCMS_EmitirDocVinculado(Linhas("Texto do vinculo"), nrCupom));

            Assert.Equal(int.Parse(grg) + 1, int.Parse(ecf.KCMS_retornaContadorAtual(enmContador.CVCDGNF)));
            Assert.DoesNotContain("COMPROVANTE CREDITO OU DEBITO", Bobina());
            Assert.Contains("RELATORIO GERENCIAL", Bobina());
        }
    }
}
