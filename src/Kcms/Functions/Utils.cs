/*
 * Blocks the calling thread for the given number of milliseconds.
 */
using System.Threading;

namespace Kcms.Functions
{
    public static class Utils
    {
        public static void Sleep(int milissegundos)
        {
            Thread.Sleep(milissegundos);
        }
    }
}
