using System.Collections.Generic;

namespace DaldaLia
{
    /// <summary>
    /// Classe Cobl como duplicatas e intermediador
    /// </summary>
    public class Cobr
    {
        /// <summary>
        /// Objeto com o tipo Fat como intermediador
        /// </summary>
        public Fat Fat;
        /// <summary>
        /// Lista de duplicatas
        /// </summary>
        public List<Dup> Dup = new List<Dup>();
        /// <summary>
        /// Metodo que monta uma string com as duplicatas da nota
        /// </summary>
        /// <param name="cob">Objeto tipo Cobr com as informações</param>
        /// <param name="listaCobr">Lista de Duplicatas</param>
        /// <param name="pSeria">Seria da nota, caso seja um  a duplicata deve ser fracionada</param>
        /// <param name="NumNot">NUmero da nota, caso não seja capturada pela lista</param>
        public string MontaDuplicata(Cobr cob, List<Dup> listaCobr, int pSeria, string NumNot)
        {
            string ret = "";
            int x = 0;
            string numfat = "NE";
            // A null cob gives the "NE" placeholder; Fat is a struct, so it is never null.
            if(cob != null)
            {
                numfat = cob.Fat.nFat;
            }
            for (int i = 0; i < listaCobr.Count; i++)
            {
                x++;
                // Every third installment gets a "|" separator after its 60-character column, and
                // then the counter restarts. For example, 5 installments give the groups A B C| D
                // E.
                if (x > 2)
                {
                    // In series 1 each item is prefixed with the invoice number, as "nFat /nDup".
                    // Other series show nDup alone. Each item is padded to 60 characters but not
                    // truncated, so longer text widens its column.
                    ret += ((pSeria.Equals(1) ? numfat + " /" + listaCobr[i].nDup : listaCobr[i].nDup) +
                        "   " + listaCobr[i].dVenc.ToString("dd/MM/yyyy") + "   " +
                        listaCobr[i].vDup.ToString("N2")).PadRight(60,' ') + "|";
                    x = 0;
                } else 
                {
                    ret += ((pSeria.Equals(1) ? numfat + " /" + listaCobr[i].nDup : listaCobr[i].nDup) +
                        "   " + listaCobr[i].dVenc.ToString("dd/MM/yyyy") + "   " +
                        listaCobr[i].vDup.ToString("N2")).PadRight(60, ' ');
                }
            }
            // An empty list returns an empty string.
            return ret;
        }
    }
    /// <summary>
    /// Classe que guarda as duplicatas da nota
    /// </summary>
    public class Dup
    {
        /// <summary>
        /// Numero da duplicata
        /// </summary>
        public string nDup;
        /// <summary>
        /// Data de vencimento da duplicata
        /// </summary>
        public System.DateTime dVenc;
        /// <summary>
        /// Valor da duplicata.
        /// </summary>
        public double vDup;
    }
    /// <summary>
    /// Classe que guarda informações referentes a compras
    /// </summary>
    public class Compra
    {
        /// <summary>
        /// Nota de empenho.
        /// </summary>
        public string xNEmp;
        /// <summary>
        /// Numero do pepdido.
        /// </summary>
        public string xPed;
        /// <summary>
        /// Contrato
        /// </summary>
        public string xCont;
    }

    /// <summary>
    /// Define as formas de pagamento conforme especificação
    /// </summary>
    public struct descFormaPagamento
    {
        /// <summary>
        /// Descrição das formas de pagamento.
        /// </summary>
        public string Descricao;

        /// <summary>
        /// Carrega a descrição das formas de pagamento de acordo com o tipo string
        /// </summary>
        /// <param name="TpFormaPagamento">Tipo string da forma de pagamento</param>
        /// <returns>Descrição da forma de pagamento</returns>
        public static string GetFormaPagamento(TpFormaPagamento TpFormaPagamento)
        {
            // Any value not listed, including new enum members, is described as "Outros".
            switch (TpFormaPagamento)
            {
                case DaldaLia.TpFormaPagamento.Dinheiro:
                    return "Dinheiro";
                case DaldaLia.TpFormaPagamento.Cheque:
                    return "Cheque";
                case DaldaLia.TpFormaPagamento.CartaodeCredito:
                    return "Cartão de Crédito";
                case DaldaLia.TpFormaPagamento.CartaodeDebito:
                    return "Cartão de Débito";
                case DaldaLia.TpFormaPagamento.CreditoLoja:
                    return "Crédito Loja";
                case DaldaLia.TpFormaPagamento.ValeAlimentacao:
                    return "Vale Alimentação";
                case DaldaLia.TpFormaPagamento.ValeRefeicao:
                    return "Vale Refeição";
                case DaldaLia.TpFormaPagamento.ValePresente:
                    return "Vale Presente";
                case DaldaLia.TpFormaPagamento.ValeCombustivel:
                    return "Vale Combustível";
                case DaldaLia.TpFormaPagamento.BoletoBancario:
                    return "Boleto Bancário";
                case DaldaLia.TpFormaPagamento.DepositoBancario:
                    return "Depósito Bancário";
                case DaldaLia.TpFormaPagamento.PagamentoInstantaneo:
                    return "Pagamento Instantâneo (PIX)";
                case DaldaLia.TpFormaPagamento.Transferênciabancária_CarteiraDigital:
                    return "Transferência bancária, Carteira Digital";
                case DaldaLia.TpFormaPagamento.Programadefidelidade_Cashback_CréditoVirtual:
                    return "Programa de fidelidade, Cashback, Crédito Virtual";
                case DaldaLia.TpFormaPagamento.Sempagamento:
                    return "Sem pagamento";
                default:
                    return "Outros";
            }
        }
    }
}
