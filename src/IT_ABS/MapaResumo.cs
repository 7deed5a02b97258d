/*
 * Holds one day's summary as public fields and fills them all at once from one call that takes an
 * argument per field, with the sixteen rate totals given one by one.
 */
using System;

namespace IT_ABS
{
    /// <summary>
    /// Mapa resumo do dia, preenchido com os dados da última redução Z.
    /// </summary>
    public class MapaResumo
    {
        /// <summary>
        /// Until PreencheMapaResumo runs, the fields hold their defaults: DateTime.MinValue, zeros,
        /// and a TotalAliquota of sixteen zeros.
        /// </summary>
        public DateTime DataMovimento;
        public int NrECF;
        public int CRO;
        public int CRZ;
        public int CoInicial;
        public int CoFinal;
        public int ContadorReservado;
        public decimal GTInicial;
        public decimal GTFinal;
        public decimal VendaBruta;
        public decimal Cancelamentos;
        public decimal Descontos;
        public decimal VendaLiquida;
        public decimal IsentoI1;
        public decimal NaoIncidenciaN1;
        public decimal SubstituicaoF1;
        /// <summary>Total vendido em cada uma das 16 alíquotas do ECF.</summary>
        public decimal[] TotalAliquota = new decimal[16];
        public decimal AcrescimosICMS;
        public decimal TotalNaoFiscal;
        public decimal AcrescimosNaoFiscal;
        public decimal DescontosNaoFiscal;
        public decimal CancelamentosNaoFiscal;

        /// <summary>
        /// Checks nothing and always returns true. The aliq arguments go into TotalAliquota in
        /// order, aliq01 at index 0 through aliq16 at index 15, so aliq03 lands in
        /// TotalAliquota[2].
        /// </summary>
        public bool PreencheMapaResumo(DateTime dataMovimento, int nrECF, int cro, int crz, int coInicial, int coFinal, int contadorReservado,
            decimal gtInicial, decimal gtFinal, decimal vendaBruta, decimal cancelamentos, decimal descontos, decimal vendaLiquida,
            decimal isentoI1, decimal naoIncidenciaN1, decimal substituicaoF1, decimal aliq01, decimal aliq02, decimal aliq03, decimal aliq04,
            decimal aliq05, decimal aliq06, decimal aliq07, decimal aliq08, decimal aliq09, decimal aliq10, decimal aliq11, decimal aliq12,
            decimal aliq13, decimal aliq14, decimal aliq15, decimal aliq16, decimal acrescimosICMS, decimal totalNaoFiscal,
            decimal acrescimosNaoFiscal, decimal descontosNaoFiscal, decimal cancelamentosNaoFiscal)
        {
            DataMovimento = dataMovimento;
            NrECF = nrECF;
            CRO = cro;
            CRZ = crz;
            CoInicial = coInicial;
            CoFinal = coFinal;
            ContadorReservado = contadorReservado;
            GTInicial = gtInicial;
            GTFinal = gtFinal;
            VendaBruta = vendaBruta;
            Cancelamentos = cancelamentos;
            Descontos = descontos;
            VendaLiquida = vendaLiquida;
            IsentoI1 = isentoI1;
            NaoIncidenciaN1 = naoIncidenciaN1;
            SubstituicaoF1 = substituicaoF1;
            // A new array replaces the old one. A reference to TotalAliquota taken before this
            // call keeps the old values.
            TotalAliquota = new decimal[] { aliq01, aliq02, aliq03, aliq04, aliq05, aliq06, aliq07, aliq08, aliq09, aliq10, aliq11, aliq12, aliq13, aliq14, aliq15, aliq16 };
            AcrescimosICMS = acrescimosICMS;
            TotalNaoFiscal = totalNaoFiscal;
            AcrescimosNaoFiscal = acrescimosNaoFiscal;
            DescontosNaoFiscal = descontosNaoFiscal;
            CancelamentosNaoFiscal = cancelamentosNaoFiscal;
            return true;
        }
    }
}
