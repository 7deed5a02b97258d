using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using IT_ABS;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IT_DRFR.Tests
{
    /// <summary>
    /// Base of the tests: the driver as the host uses it, in the host's pt-BR culture, with the port opened
    /// on the printer stand-in whose DLL and settings lie in the test's output folder. The stand-in keeps
    /// its state for the whole run, so each test starts from what it issues itself.
    /// </summary>
    public abstract class EcfTest : IDisposable
    {
        protected DLL_IMP ecf;
        long inicioBobina;

        protected EcfTest()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("pt-BR");
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            ecf = new IT_DRFR();
            Assert.True(ecf.KCMS_AbrirPorta("COM1"));
            DLL_Logs.ITReturn();
            inicioBobina = File.Exists("Bobina.txt") ? File.ReadAllText("Bobina.txt").Length : 0;
        }

        /// <summary>A test that failed halfway leaves no document open for the next.</summary>
        public void Dispose()
        {
            DLL_IMP._RetornoStatus status = DLL_IMP._RetornoStatus.Livre;
            if (ecf.KCMS_AbrirPorta("COM1") && ecf.KCMS_LerStatus(DLL_IMP._Status.ECF_Status, ref status) && status != DLL_IMP._RetornoStatus.Livre)
            {
                ecf.KCMS_CancelarCupom();
                ecf.KCMS_CancelarCupomNF();
            }
        }

        /// <summary>What reached the paper since the test began.</summary>
        protected string Bobina()
        {
            return File.ReadAllText("Bobina.txt").Substring((int)inicioBobina);
        }

        protected static List<string> Linhas(params string[] linhas)
        {
            return new List<string>(linhas);
        }

        /// <summary>A closed coupon of one item at rate TA, paid in full with that payment form.</summary>
        protected int CupomPago(decimal valor, int formaPGTO)
        {
            int nrCupom = 0;
            Assert.True(ecf.KCMS_AbrirCupom(ref nrCupom));
            Assert.True(ecf.KCMS_VenderItem("001", "Arroz", "TA", 1, "UN", valor, 0));
            Assert.True(ecf.KCMS_TotalizarCupom(valor, 0));
            Assert.True(ecf.KCMS_PagandoCupom(valor, formaPGTO));
            Assert.True(ecf.KCMS_FecharCupom(Linhas()));
            return nrCupom;
        }

        protected MapaResumo ReducaoZ()
        {
            MapaResumo mp = new MapaResumo();
            Assert.True(ecf.KCMS_ReducaoZ(DateTime.Now, ref mp));
            return mp;
        }
    }
}
