/*
 * Covers the non-fiscal documents: management reports and their registry, cash supply and
 * withdrawal with the drawer, non-fiscal receipts issued in one call or built step by step, and
 * cancelling the last non-fiscal receipt. Each test checks both the return values and the text
 * that reached the paper.
 */
using System.Collections.Generic;
using IT_ABS;
using Xunit;
using static IT_ABS.DLL_IMP;

namespace IT_DRFR.Tests
{
    public class NaoFiscalTests : EcfTest
    {
        [Fact]
        public void Relatorio_gerencial_padrao_e_nomeado_e_cadastro_de_relatorios()
        {
            List<string> rgs;
            string grg = ecf.KCMS_retornaContadorAtual(enmContador.CVCDGNF);

            Assert.True(ecf.KCMS_EmitirRelatGerencial(Linhas("Linha padrao")));
            Assert.True(ecf.KCMS_EmitirRelatGerencial(enmTipoRelGerencial.Meios_Pagamento, Linhas("Linha nomeada")));
            ecf.KCMS_CadastrarRelatorioGerencial("Fechamento", "|");
            // Registering a report name that already exists must fail and log Erro 153; the list
            // read back holds it once, after the two default titles.
            Assert.False(ecf.KCMS_CadastrarRelatorioGerencial("Fechamento", "|"));

            Assert.Contains("Erro 153", DLL_Logs.ITReturn());
            Assert.True(ecf.KCMS_LerRG_ECF(out rgs));
            Assert.Equal(new[] { "Relatorio", "Meios Pagamento", "Fechamento" }, rgs);
            // Only the two emitted reports advance the CVCDGNF counter; registrations do not.
            Assert.Equal(int.Parse(grg) + 2, int.Parse(ecf.KCMS_retornaContadorAtual(enmContador.CVCDGNF)));
            Assert.Contains("RELATORIO GERENCIAL: Relatorio", Bobina());
            Assert.Contains("RELATORIO GERENCIAL: Meios Pagamento" + System.Environment.NewLine + "Linha nomeada", Bobina());
        }

        [Fact]
        public void Suprimento_sangria_e_gaveta()
        {
            _RetornoStatus gaveta = _RetornoStatus.Gaveta_Fechada;
            Assert.True(ecf.KCMS_AbrirGaveta());
            ecf.KCMS_LerStatus(_Status.GavetaStatus, ref gaveta);
            Assert.Equal(_RetornoStatus.Gaveta_Aberta, gaveta);

            Assert.True(ecf.KCMS_Suprimento(100));
            Assert.True(ecf.KCMS_Sangria(30.5m));

            // Each line carries the label and the value in pt-BR form with two decimals, so 30.5m
            // prints as 30,50; reading the drawer afterwards must show it closed again.
            Assert.Contains("SUPRIMENTO                        100,00", Bobina());
            Assert.Contains("SANGRIA                            30,50", Bobina());
            ecf.KCMS_LerStatus(_Status.GavetaStatus, ref gaveta);
            Assert.Equal(_RetornoStatus.Gaveta_Fechada, gaveta);
        }

        [Fact]
        public void Recebimentos_nao_fiscais_numa_chamada()
        {
            Assert.Equal(new[] { "Sangria", "Suprimento", "Contra Vale", "Recebimento" }, ecf.KCMS_GetTotalizadoresNaoFiscais());

            Assert.True(ecf.KCMS_ContraVale(12));
            // Totalizer 4 is Recebimento, the fourth name in the list above counted from one;
            // payment form 2 prints as Ticket, while the name overload given Vale Refeicao prints
            // Outros.
            Assert.True(ecf.KCMS_EmitirRecebimentoNaoFiscal("4", 20, 2));
            Assert.True(ecf.KCMS_EmitirRecebimentoNaoFiscal("4", 25, "Vale Refeicao"));

            string bobina = Bobina();
            Assert.Contains("CONTRA VALE                        12,00", bobina);
            Assert.Contains("Ticket                             20,00", bobina);
            Assert.Contains("Outros                             25,00", bobina);
        }

        [Fact]
        public void Recebimento_nao_fiscal_passo_a_passo_e_cancelamento()
        {
            Assert.True(ecf.KCMS_AbrirRecebimentoNaoFiscal());
            // A 10 percent discount on 50 takes off 5, so the receipt totals 45, the amount then
            // paid.
            Assert.True(ecf.KCMS_DescontoAcrescimoRecebimentoNaoFiscal(4, enmTipoDescontoAcrescimo.Desconto, enmTipoValorPercentual.Percentual, 10, 50));
            Assert.False(ecf.KCMS_PagarRecebimentoNaoFiscal("Vale", 45, ""));
            Assert.Contains("Forma de Pagamento não Programada", DLL_Logs.ITReturn());
            Assert.True(ecf.KCMS_PagarRecebimentoNaoFiscal("Dinheiro", 45, "pago"));
            Assert.True(ecf.KCMS_FecharRecebimentoNaoFiscal("Obrigado"));

            // The first cancel voids the receipt just closed; a second finds nothing left to
            // cancel and fails.
            Assert.True(ecf.KCMS_CancelarCupomNF());
            Assert.False(ecf.KCMS_CancelarCupomNF());

            string bobina = Bobina();
            Assert.Contains("RECEBIMENTO                        45,00", bobina);
            Assert.Contains("Obrigado", bobina);
            Assert.Contains("COMPROVANTE NAO-FISCAL CANCELADO", bobina);
        }
    }
}
