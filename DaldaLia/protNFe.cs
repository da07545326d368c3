/*
 * Holds an invoice's protocol reply fields as plain public fields, with no logic of its own.
 */
using System;


namespace DaldaLia
{
    public class protNFe
    {
        //infProt
        public int tpAmb;
        public string verAplic;
        public string chNFe;
        public DateTime dhRecbto;
        public string nProt;
        public string digVal;
        public int cStat;
        public string xMotivo;
    }
}
