using System;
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
    /// on the printer stand-in whose DLL and settings lie in the test's output folder.
    /// </summary>
    public abstract class EcfTest
    {
        protected DLL_IMP ecf;

        protected EcfTest()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("pt-BR");
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            ecf = new IT_DRFR();
            Assert.True(ecf.KCMS_AbrirPorta("COM1"));
            DLL_Logs.ITReturn();
        }

        /// <summary>What reached the paper from here on.</summary>
        protected static long MarcaBobina()
        {
            return File.Exists("Bobina.txt") ? new FileInfo("Bobina.txt").Length : 0;
        }

        protected static string Bobina(long desde)
        {
            return File.ReadAllText("Bobina.txt").Substring((int)desde);
        }
    }
}
