using Xunit;

namespace IT_DRFR.Tests
{
    public class PortaTests : EcfTest
    {
        [Fact]
        public void AbrirPorta_grava_configuracao_e_impressora_responde()
        {
            string valor = "";
            DarumaFramework.regAlterarValor_Daruma("ECF\\ArredondarTruncar", "A");

            Assert.True(ecf.KCMS_AbrirPorta("COM1"));

            DarumaFramework.regRetornaValorChave_DarumaFramework("ECF", "ArredondarTruncar", ref valor);
            Assert.Equal("T", valor);
            string msg;
            Assert.False(ecf.KCMS_ECFInoperante(out msg));
        }
    }
}
