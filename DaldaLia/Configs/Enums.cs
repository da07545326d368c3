namespace DaldaLia.Configs {
    /// <summary>
    /// Per-company settings, with separate print and save settings for NFC-e and NF-e.
    /// </summary>
    public class Empresa {
        #region Propriedades

        /// <summary>
        /// Autorizado a usar o programa
        /// </summary>
        public bool autorizado { get; set; }

        public string cnpj { get; set; } = "";
        public string RazSocial { get; set; } = "";

        public bool ImprimirParcelas { get; set; }

        /// <summary>
        /// These have no initializer, so both stay null until assigned.
        /// </summary>
        public ConfNFCe ConfNFCe { get; set; }
        public ConfNfe ConfNfe { get; set; }

        #endregion
    }

    /// <summary>
    /// Settings shared by NFC-e and NF-e. salvarCaminho picks the backup folder layout used by the
    /// Arquivo copy methods.
    /// </summary>
    public abstract class ConfNFeBase {
        #region Propriedades

        public Enums.DirArquivos salvarCaminho { get; set; }

        public string camLogo { get; set; } = "";
        public string camXML { get; set; } = "";
        public string camDanfe { get; set; } = "";

        public Enums.NomeArquivo salvarNome { get; set; }

        public int numCopias { get; set; }

        public string impressora { get; set; } = "";

        public Enums.Impressora confImp { get; set; }

        public bool criaDirAuto { get; set; }

        public bool impCodBarra { get; set; }

        public bool enviarEmail { get; set; }

        public bool separaCSTbarra { get; set; }

        public bool listarNFERefDadosAdic { get; set; }

        public bool impCodBarDescProd { get; set; }

        #endregion
    }

    public class ConfNFCe : ConfNFeBase {
        #region Propriedades

        /// <summary>
        /// Paper width and margins exist only in the NFC-e settings.
        /// </summary>
        public float LarguraPapel { get; set; }
        public float MargemTopo { get; set; }
        public float MargemEsquerda { get; set; }
        public float MargemDireita { get; set; }

        #endregion
    }

    /// <summary>
    /// It adds nothing to the base class and gives NF-e settings their own type.
    /// </summary>
    public class ConfNfe : ConfNFeBase {
    }
}

namespace DaldaLia.Configs.Enums {
    /// <summary>
    /// Layout of the dated backup folders; Diretorio.CaminhoDANFE reads it as an int: AnoDiaMes
    /// gives root\yyyy\MM, AnoMes gives root\yyyyMM.
    /// </summary>
    public enum DirArquivos {
        AnoDiaMes = 0,
        AnoMes = 1
    }

    /// <summary>
    /// How saved files are named; 0 names them by the access key, any other value by number and
    /// series.
    /// </summary>
    public enum NomeArquivo {
        Chave_Acesso = 0
    }

    /// <summary>
    /// Printer choice: the system default, one picked in a dialog, or the one named in the
    /// settings.
    /// </summary>
    public enum Impressora {
        Padrao = 0,
        Selecionar,
        Especifica
    }
}
