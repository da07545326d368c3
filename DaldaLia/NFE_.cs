/*
 * Models an electronic invoice as a tree of section objects rooted at NFE_, whose constructor
 * creates every section except Tipo, cce and inutilizacao, so callers can set fields directly. Two
 * NFE_ methods flatten a list of payment entries into '*'-separated strings, one of payment names
 * and one of amounts, for NFC-e output. The pag class holds those entries along with vTroco.
 */
using System;
using System.Collections.Generic;
using static DaldaLia.pag;
using System.Windows.Forms;

namespace DaldaLia
{
    /// <summary>
    /// CLASSE QUE REPRESENTA A ESTRUTURA DE UMA NOTA FISCAL ELETRÔNICA
    /// </summary>
    public class NFE_
    {
        public Total Total;
        public NFTipo Tipo { get; set; }
        public Ide ide { get; set; }
        public Dest dest { get; set; }
        public Emit emit { get; set; }
        public qrCode qrCode { get; set; }
        public infNFe infNFe { get; set; }
        public pag pag { get; set; }
        public protNFe protNFe { get; set; }
        public Compra compra { get; set; }
        public Exporta exporta { get; set; }
        public InfAdic infAdic { get; set; }
        public Retirada retirada { get; set; }
        public Entrega entrega { get; set; }
        public Cobr cobr { get; set; }
        public Transp Transp { get; set; }
        public veicProd veicProd { get; set; }
        public List<ProdutoServico> prod { get; set; }
        public CCe cce { get; set; }
        public Inutilizacao inutilizacao { get; set; }
        /// <summary>
        /// Tipo, cce and inutilizacao are not created here, so they keep their default value until
        /// assigned.
        /// </summary>
        public NFE_()
        {
            Total = new Total();
            ide = new Ide();
            emit = new Emit();
            dest = new Dest();
            qrCode = new qrCode();
            infNFe = new infNFe();
            protNFe = new protNFe();
            compra = new Compra();
            exporta = new Exporta();
            infAdic = new InfAdic();
            retirada = new Retirada();
            entrega = new Entrega();
            cobr = new Cobr();
            Transp = new Transp();
            veicProd = new veicProd();
            prod = new List<ProdutoServico>();
            pag = new pag();
            //e os valores padrão
            infNFe.Versao = 2m;
        }

        /// <summary>
        /// Uses the passed list, not this.pag. A null list throws and an empty one gives "". Each
        /// name is followed by '*': an entry with desctPag "Dinheiro" and an Outros entry with xPag
        /// "Vale" give "Dinheiro*Vale*".
        /// </summary>
        public string TipoPagNFCe(List<detPag> pag)
        {
            if (pag.Count < 1)
                return "";

            string meioPagamento = "";

            for (int i = 0; i < pag.Count; i++)
            {
                // An Outros entry whose xPag is blank falls back to desctPag.
                if (pag[i].tPag == TpFormaPagamento.Outros && (pag[i].xPag != null && !string.IsNullOrWhiteSpace(pag[i].xPag)))                
                     meioPagamento += pag[i].xPag + "*";                
                else
                   meioPagamento += pag[i].desctPag + "*";
            }
            return meioPagamento;
        }

        /// <summary>
        /// '*' goes only between entries. "N2" follows the current culture, so 1234.5 and 10 give
        /// "1.234,50*10,00" under pt-BR and "1,234.50*10.00" under en-US.
        /// </summary>
        public string ValorPagNFCe(List<detPag> pag)
        {
            if (pag.Count < 1)
                return "";

            string meioPagamento = "";

            for (int i = 0; i < pag.Count; i++)
                meioPagamento += pag[i].vPag.ToString("N2") + (i < pag.Count - 1 ? "*" : "");

            return meioPagamento;
        }
    }

    public class Exporta
    {

        public string UFEmbarq;
        public string xLocEmbarq;
        public string UFSaidaPais;
        public string xLocExporta;
        public string xLocDespacho;

    }

    public class InfAdic
    {
        /// <summary>
        /// Both strings start empty, and the constructor creates the three lists, so none is null
        /// on a new instance.
        /// </summary>
        public string infAdFisco = "";
        public string infCpl = "";
        public List<obsCont> obsCont;
        public List<obsFisco> obsFisco;
        public List<procRef> procRef;
        public InfAdic()
        {
            obsCont = new List<obsCont>();
            obsFisco = new List<obsFisco>();
            procRef = new List<procRef>();
        }
    }

    public class obsCont
    {

        public string xCampo;
        public string xTexto;
    }

    public class obsFisco
    {

        public string xCampo;
        public string xTexto;
    }

    public class procRef
    {

        public string nProc;
        public string indProc;
    }

    public class infNFe
    {
        public string ID;
        /// <summary>
        /// The NFE_ constructor sets this to 2.
        /// </summary>
        public decimal Versao;
    }


    public class pag
    {
        /// <summary>
        /// Created inline, so a new pag starts with an empty list.
        /// </summary>
        public List<detPag> detPags = new List<detPag>();
        public double vTroco;

        public class detPag
        {
            public TpFormaPagamento tPag;
            public string desctPag;
            public double vPag;
            public string xPag;
            public string CNPJ;
            public TpBandeiraCartao tBand;
            public string cAut;
            public int tpIntegra;
            /// <summary>
            /// Only cAut and CNPJ are set; desctPag and xPag stay null, and appending a null adds
            /// nothing to the string.
            /// </summary>
            public detPag()
            {
                cAut = CNPJ = string.Empty;
            }
        }
    }



}
