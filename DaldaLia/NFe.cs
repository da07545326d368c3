using System;
using System.Collections.Generic;

namespace DaldaLia
{
    /// <summary>
    /// Identificação da nota (grupo ide). chave is the infNFe Id without its "NFe" prefix.
    /// </summary>
    public class Ide
    {
        public int cUF;
        public string natOp = "";
        public int indPag;
        public int mod;
        public int serie;
        public string nNF = "";
        public DateTime dhEmi;
        public DateTime dhSaiEnt;
        public int tpNF;
        public int idDest;
        public int cMunFG;
        public int tpImp;
        public int cDV;
        public int tpAmb;
        public int finNFe;
        public int indFinal;
        public string chave = "";
    }

    /// <summary>
    /// Endereço de um participante (enderEmit, enderDest).
    /// </summary>
    public class Endereco
    {
        public string xLgr = "";
        public string nro = "";
        public string xCpl = "";
        public string xBairro = "";
        public string xMun = "";
        public string UF = "";
        public string CEP = "";
        public string fone = "";
    }

    public class enderEmit : Endereco
    {
    }

    public class enderDest : Endereco
    {
    }

    /// <summary>
    /// Emitente (grupo emit).
    /// </summary>
    public class Emit
    {
        public string CNPJ = "";
        public string CPF = "";
        public string xNome = "";
        public string xFant = "";
        public string IE = "";
        public int CRT;
        public enderEmit enderEmit = new enderEmit();
    }

    /// <summary>
    /// Destinatário (grupo dest).
    /// </summary>
    public class Dest
    {
        public string CNPJ = "";
        public string CPF = "";
        public string xNome = "";
        public string IE = "";
        public string email = "";
        public enderDest enderDest = new enderDest();
    }

    /// <summary>
    /// One item (det/prod) with the taxes the DANFE prints; vTotTrib comes from det/imposto.
    /// </summary>
    public class ProdutoServico
    {
        public string cProd { get; set; } = "";
        public string xProd { get; set; } = "";
        public string NCM { get; set; } = "";
        public string CST { get; set; } = "";
        public int CFOP { get; set; }
        public string uCom { get; set; } = "";
        public double qCom { get; set; }
        public double vUnCom { get; set; }
        public double vProd { get; set; }
        public double vBC { get; set; }
        public double vICMS { get; set; }
        public double pICMS { get; set; }
        public double vIPI { get; set; }
        public double pIPI { get; set; }
        public double vTotTrib { get; set; }
    }

    /// <summary>
    /// Veículo novo (det/prod/veicProd); no print reads its fields, so it holds none.
    /// </summary>
    public class veicProd
    {
    }

    /// <summary>
    /// Local de retirada; no print reads its fields, so it holds none.
    /// </summary>
    public class Retirada
    {
    }

    /// <summary>
    /// Local de entrega; no print reads its fields, so it holds none.
    /// </summary>
    public class Entrega
    {
    }

    /// <summary>
    /// Retenções de tributos (total/retTrib); no print reads its fields, so it holds none.
    /// </summary>
    public struct retTrib
    {
    }

    /// <summary>
    /// Transporte (grupo transp): who pays the freight, the carrier and the volumes.
    /// </summary>
    public class Transp
    {
        public ModFrete modFrete;
        public Transporta Transporta = new Transporta();
        public List<Vol> Vol = new List<Vol>();
    }

    public class Transporta
    {
        public string CNPJ;
        public string xNome;
        public string IE;
        public string xEnder;
        public string xMun;
        public string UF;
    }

    public class Vol
    {
        public int qVol;
        public string esp;
        public string marca;
        public string nVol;
        public double pesoL;
        public double pesoB;
    }

    /// <summary>
    /// Via de transporte internacional da importação (DI/tpViaTransp).
    /// </summary>
    public enum TpTipoViaTransp
    {
        Maritima = 1,
        Fluvial = 2,
        Lacustre = 3,
        Aerea = 4,
        Postal = 5,
        Ferroviaria = 6,
        Rodoviaria = 7,
        Conduto = 8,
        MeiosProprios = 9,
        EntradaSaidaFicta = 10,
        Courier = 11,
        EmMaos = 12,
        PorReboque = 13
    }

    /// <summary>
    /// Forma de importação quanto a intermediação (DI/tpIntermedio).
    /// </summary>
    public enum TpTipoIntermedio
    {
        ContaPropria = 1,
        ContaeOrdem = 2,
        Encomenda = 3
    }
}
