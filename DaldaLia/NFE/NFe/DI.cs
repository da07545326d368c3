/*
 * Holds an import declaration (DI) and its list of additions (Adi) as public fields.
 */
using System;
using System.Collections.Generic;

namespace DaldaLia.NFE.NFe
{
    public class DI
    {
        public string nDI;
        public DateTime dDI;
        public string xLocDesemb;
        public string UFDesemb;
        public DateTime dDesemb;
        public string cExportador;
        public TpTipoViaTransp tpViaTransp;
        public double vAFRMM;
        public TpTipoIntermedio tpIntermedio;
        public string CNPJ;
        public string UFTerceiro;
        public List<Adi> adi;

        public DI()
        {
            // The list starts empty, so adi is never null right after construction.
            adi = new List<Adi>();
        }
    }

    public class Adi {
        public int nAdicao;
        public int nSeqAdi;
        public string cFabricante;
        public double vDescDI;
        public string nDraw;
    }

}
