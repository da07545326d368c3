using System;

namespace DaldaLia
{
    /// <summary>
    /// The consultation address is kept in the Description attribute and not in the numeric value.
    /// </summary>
    public enum LinkUF
    {
        [System.ComponentModel.Description("www.dfeportal.fazenda.pr.gov.br/dfe-portal/rest/servico/consultaNFCe")]
        PR = 1
    }

    /// <summary>
    /// 0 to 2 are implicit and SemFrete jumps to 9, so codes 3 to 8 have no member. Reordering the
    /// first three would change their codes.
    /// </summary>
    public enum ModFrete
    {
        ContaEmitente,       // 0  Emitente
        ContaDestinatario,   // 1  Destinatário
        ContaTerceiros,      // 2  Terceiros
        SemFrete = 9         // 9  Sem frete
    }

    /// <summary>
    /// Starts at 1, so default(NFTipo), which is 0, is not a named member.
    /// </summary>
    public enum NFTipo
    {
        NFe = 1,
        CCe = 2,
        NFCe = 3,
        INU = 4
    }

    /// <summary>
    /// Description holds the display label. The default 0 is not a named member.
    /// </summary>
    public enum TipoAmbiente
    {
        [System.ComponentModel.Description("Produção")]
        taProducao = 1,         // 1 - Produção
        [System.ComponentModel.Description("Homologação")]
        taHomologacao = 2         // 2 - Homologação
    }

    /// <summary>
    /// teNone is the default 0 and has an empty label. Code 3 has no member.
    /// </summary>
    public enum TipoEmissao
    {
        [System.ComponentModel.Description("")]
        teNone = 0,
        [System.ComponentModel.Description("Normal")]
        teNormal = 1,           // 1 - Normal
        [System.ComponentModel.Description("Contingência com formulário de segurança (FS)")]
        teFS = 2,               // 2 - Contingência FS
        [System.ComponentModel.Description("Contingência com EPEC")]
        teEPEC = 4,             // 4 - EPEC
        [System.ComponentModel.Description("Contingência com formulário de segurança (FS-DA)")]
        teFSDA = 5,             // 5 – Formulário de Segurança para impressão de Documento Auxiliar de Documento Fiscal Eletrônico (FS-DA)
        [System.ComponentModel.Description("Contingência com SVC-AN")]
        teSVCAN = 6,            // 6 – Contingência SVC-AN
        [System.ComponentModel.Description("Contingência com SVC-RS")]
        teSVCRS = 7,            // 7 – Contingência SVC-RS
        [System.ComponentModel.Description("Contingência com SVC-SP")]
        teSVCSP = 8,            // 8 – Contingência SVC-SP
        [System.ComponentModel.Description("Contingência Off-Line (NFC-e)")]
        teOffLine = 9           // 9 – Contingência off-line da NFC-e
    }

    /// <summary>
    /// Implicit values 0 to 2, so the default is Expot and not None.
    /// </summary>
    public enum TipoImpressao
    {
        Expot, Print, None
    }

    /// <summary>
    /// Codes 5 to 98 have no member.
    /// </summary>
    public enum TpBandeiraCartao
    {
        Visa = 1,
        MasterCard = 2,
        AmericanExpress = 3,
        Sorocred = 4,
        Outros = 99
    }

    /// <summary>
    /// The default 0 is not a named member.
    /// </summary>
    public enum TpCRT
    {
        crtSimplesNacional = 1,         // Simples Nacional 
        crtSimplesExcessoReceita = 2,   // Simples Nacional - excesso de receita
        crtRegimeNormal = 3           // Regime Normal
    }

    /// <summary>
    /// Implicit 0 and 1 match the codes in the comments, so the order must stay.
    /// </summary>
    public enum TpConsumidorFinal
    {
        Nao,              // 0 - Normal
        ConsumidorFinal   // 1 - Consumidor final
    }

    /// <summary>
    /// Interna is 1 and the next members follow as 2 and 3. A member inserted here would shift
    /// those codes.
    /// </summary>
    public enum TpDestinoOperacao
    {
        Interna = 1,            // 1 - Interna
        Interestadual,          // 2 - Interestadual
        Exterior                // 3 - Exterior
    }

    /// <summary>
    /// Implicit 0 to 3 follow declaration order, as in the comments.
    /// </summary>
    public enum TpDeterminacaoBaseIcms
    {
        dbiMargemValorAgregado,     // 0 - Margem Valor Agregado(%) 
        dbiPauta,                   // 1 - Pauta(Valor)
        dbiPrecoTabelado,           // 2 - Preço Tabelado Máx. (valor)
        dbiValorOperacao            // 3 - valor da operação
    }

    /// <summary>
    /// Values 1 to 5 follow from declaration order after the explicit 0.
    /// </summary>
    public enum TpDeterminacaoBaseIcmsST
    {
        dbisPrecoTabelado = 0,         // Preço tabelado ou máximo sugerido
        dbisListaNegativa,             // Lista Negativa (valor)
        dbisListaPositiva,             // Lista Positiva (valor)
        dbisListaNeutra,               // Lista Neutra (valor)
        dbisMargemValorAgregado,       // Margem Valor Agregado(%) 
        dbisPauta                      // Pauta (valor)
    }

    public enum TpFinalidadeNFe
    {
        Normal = 1,          // 1 - NFe normal
        Complementar = 2,    // 2 - complementar
        Ajuste = 3,          // 3 - de ajuste
        Devolucao = 4        // 4 - Devolução/Retorno
    }

    /// <summary>
    /// Codes are not contiguous: 6 to 9, 14 and 20 to 89 have no member. Two names contain accented
    /// letters, and ToString returns them exactly as written.
    /// </summary>
    public enum TpFormaPagamento
    {
        Dinheiro = 1,
        Cheque = 2,
        CartaodeCredito = 3,
        CartaodeDebito = 4,
        CreditoLoja = 5,
        ValeAlimentacao = 10,
        ValeRefeicao = 11,
        ValePresente = 12,
        ValeCombustivel = 13,
        BoletoBancario = 15,
        DepositoBancario = 16,
        PagamentoInstantaneo = 17,
        Transferênciabancária_CarteiraDigital = 18,
        Programadefidelidade_Cashback_CréditoVirtual = 19,
        Sempagamento = 90,
        Outros = 99
    }

    /// <summary>
    /// Only 1, 2 and 9 are named.
    /// </summary>
    public enum TpIndIEDest
    {
        Contribuinte = 1,                   // ICMS - 1 - Contribuinte ICMS 
        Isento = 2,                   // 2 - Isento
        NaoContribuinte = 9                    // 9 - Não Contribuinte
    }

    public enum TpIndISS
    {
        iiExigivel = 1,               // 1 - Exigível
        iiNaoIncidencia = 2,               // 2 - Não incidência
        iiIsencao = 3,               // 3 - Isenção
        iiExportacao = 4,               // 4 - Exportação
        iiImunidade = 5,               // 5 - Imunidade
        iiExigSuspDecisaoJudicial = 6,               // 6 - Exigibilidade Suspensa por Decisão Judicial
        iiExigSuspProcessoAdm = 7                // 7 - Exigibilidade Suspensa por Processo Administrativo
    }

    public enum TpIndicadorPagamento
    {
        ipVista = 0,       // 0= Pagamento à vista
        ipPrazo = 1,       // 1= Pagamento à prazo
        ipOutras = 2       // 2= outros
    }

    public enum TpIndicadorTotal
    {
        itNaoSomaTotalNFe = 0,       // 0 - valor dos itens não compõe o valor total da NFe
        itSomaTotalNFe = 1        // 1 - valor dos itens compõe o valor total da NFe
    }

    /// <summary>
    /// The values are model numbers and not positions, so code that loops over the members gets
    /// them in value order, not declaration order.
    /// </summary>
    public enum TpMod
    {
        modNFe = 55,              // Tipo - 55-NFE - NF-e
        modNFCe = 65,              // 65-NFC - NFC-e (modelo 65)
        modCTe = 57,              // 57-CTE - CT-e
        modMDFe = 58,              // 58-MDF - MD-e
        modIntefinido = 99
    }

    public enum TpPresencaComprador
    {
        Nao = 0,                   // 0 - Não se aplica (por exemplo, para a NF-e complementar ou de ajuste)
        Presencial = 1,                   // 1 - Operação presencial
        Internet = 2,                   // 2 - Operação não presencial - Internet
        Teleatendimento = 3,                   // 3 - Operação não presencial - Teleatendimento
        Outros = 9                    // 9 - Operação não presencial - Outros
    }

    /// <summary>
    /// Implicit 0 to 3 follow declaration order.
    /// </summary>
    public enum TpProcessoEmissao
    {
        AplicativoContribuinte,    // 0- emissao de nf-e com aplicativo do contribuinte
        AvulsaFisco,               // 1- Emissão de NF-e Avulsa pelo Fisco
        AvulsaContribuinte,        // 2- Emissão de NF-e avulsa pelo Contribuinte com certificado digital do contribuinte
        ContribuinteAplicativoFisco // 3- Emissão NF-e pelo contribuinte com aplicativo fornecido pelo Fisco
    }

    /// <summary>
    /// Nenhum is 0 and the rest follow as 1 to 6, matching the comments.
    /// </summary>
    public enum TpRegimeTributario
    {
        Nenhum,                          // nenhum
        Microempresa_Municipal,          // 1- Microempresa Municipal
        Estimativa,                      // 2- Estimativa
        Sociedade_de_Profissionais,      // 3- Sociedade de Profissionais
        Cooperativa,                     // 4- Cooperativa
        Microempresário_Individual__MEI, // 5- Microempresário Individual (MEI)
        Microempresário_e_Empresa_de_Pequeno_Porte__ME_EPP  // 6- Microempresário e Empresa de Pequeno Porte (ME EPP)
    }



    /// <summary>
    /// Nothing here derives vLiq. With vOrig 100 and vDesc 10 set, vLiq stays 0 until it is
    /// assigned.
    /// </summary>
    public struct Fat
    {
        public String nFat;                         // Número da Fatura
        public double vOrig;                        // Valor Original da Fatura; 
        public double vDesc;                        // Valor do desconto
        public double vLiq;                         // Valor Liquido da Fatura
    }

    /// <summary>
    /// A value type, so a copy carries all totals and changing the copy leaves the source
    /// unchanged.
    /// </summary>
    public struct ICMSTot                           // Informação de ICMS por ocasião do consumo (código J e não J01 |J02|j03|J04|J05|J06) 
    {
        public double vBC;                          // Base de cálculo do ICMS; 
        public double vICMS;                        // Valor Total do ICMS; 
        public double vICMSDeson;                   // Valor Total do ICMS Desonerado; 
        public double vICMSUFDest;                  // Valor Total do ICMS Partilha UF Destinatário
        public double vFCPUFDest;                   // Valor Total do FCP UF Destinatário
        public double vICMSUFRemet;                 // Valor Total do ICMS Partilha UF Remetente
        public double vBCST;                        // Base de cálculo do ICMS ST; 
        public double vST;                          // Valor Total do ICMS ST; 
        public double vProd;                        // Valor Total dos produtos e serviços;
        public double vFrete;                       // Valor Total do Frete; 
        public double vSeg;                         // Valor Total do Seguro; 
        public double vDesc;                        // Valor Total do Desconto; 
        public double vII;                          // Valor Total do II; 
        public double vIPI;                         // Valor Total do IPI; 
        public double vIPIDevol;                    // Valor Total do IPI devolvido; 
        public double vPIS;                         // Valor do PIS; 
        public double vCOFINS;                      // Valor do COFINS; 
        public double vOutro;                       // Outras Despesas acessórias; 
        public double vNF;                          // Valor Total do NF; 
        public double vTotTrib;                     // Valor aproximado total de tributos federais, estaduais e municipais.
    }

    /// <summary>
    /// dCompet defaults to DateTime.MinValue and cRegTrib to 0 when not set.
    /// </summary>
    public struct ISSQNtot                          // ISSQN
    {
        public double vServ;                         // Valor Total dos Serviços sob não-incidência ou não tributados pelo ICMS. 
        public double vBC;                           // Valor Total Base de Cálculo do ISS
        public double vISS;                          // Valor Total do ISS. 
        public double vPIS;                          // Valor Total do PIS sobre serviços
        public double vCOFINS;                       // Valor Total do COFINS sobre serviços
        public DateTime dCompet;                     // Data da Prestação do Serviço
        public double vDeducao;                      // Valor total dedução para redução da Base de Cálculo
        public double vOutro;                        // Valor total outras retenções
        public double vDescIncond;                   // Valor total desconto incondicionado
        public double vDescCond;                     // Valor total desconto condicionado
        public double vISSRet;                       // Valor total retenção ISS
        public int cRegTrib;                         // Código de Regime Especial de Tributação
    };

    /// <summary>
    /// ICMSTot and ISSQNtot are held by value, so t.ICMSTot.vNF can be assigned through a variable
    /// or field holding Total but not through a property that returns a copy.
    /// </summary>
    public struct Total
    {
        public ICMSTot ICMSTot;
        public ISSQNtot ISSQNtot;
        public retTrib retTrib;                       // Retenções de Tributos

    };
}
