/*
 * Checks opening the port: the configuration it writes, the inoperative state after a wrong port,
 * and failing when the framework DLL is missing from the current folder.
 */
using System;
using System.IO;
using Xunit;

namespace IT_DRFR.Tests
{
    public class PortaTests : EcfTest
    {
        [Fact]
        public void AbrirPorta_grava_configuracao_e_carrega_aliquotas()
        {
            string valor = "";
            DarumaFramework.regAlterarValor_Daruma("ECF\\ArredondarTruncar", "A");
            ecf = new IT_DRFR();

            Assert.True(ecf.KCMS_AbrirPorta("COM1"));

            // Opening the port writes T over the A set beforehand.
            DarumaFramework.regRetornaValorChave_DarumaFramework("ECF", "ArredondarTruncar", ref valor);
            Assert.Equal("T", valor);
            CupomPago(1, 1);
            Assert.Contains("I1800", Bobina());
        }

        [Fact]
        public void Porta_errada_deixa_ECF_inoperante_e_diz_por_que()
        {
            string msg;
            Assert.False(ecf.KCMS_AbrirPorta("COM2"));

            Assert.True(ecf.KCMS_ECFInoperante(out msg));
            Assert.Contains("Impressora Desligada", msg);

            // Reopening the right port clears the inoperative state.
            Assert.True(ecf.KCMS_AbrirPorta("COM1"));
            Assert.False(ecf.KCMS_ECFInoperante(out msg));
        }

        [Fact]
        public void Sem_a_DLL_do_framework_a_porta_nao_abre()
        {
            string pasta = Path.Combine(Path.GetTempPath(), "sem_dll");
            Directory.CreateDirectory(pasta);
            // The base constructor sets the output folder again, so this change lasts only for
            // this test.
            Directory.SetCurrentDirectory(pasta);

            Assert.False(ecf.KCMS_AbrirPorta("COM1"));

            Assert.Contains("DarumaFrameWork.dll não encontrada", IT_ABS.DLL_Logs.ITReturn());
        }
    }
}
