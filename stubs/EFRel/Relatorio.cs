// STAND-IN for the EFRel report engine, which no registry serves. It is not the maker's engine:
// it keeps only the members DaldaLia's print classes call, and reads a plain .frx-style XML
// layout (see Rep/*.frx beside DaldaLia.exe):
//   <Report>
//     <Dictionary><Parameter Name="x" Value="default"/></Dictionary>
//     <ReportPage PaperWidth="210" PaperHeight="297" (mm) Margin="8" UnlimitedHeight="true|false"
//                 HeightParameter="name" (given the height) WidthParameter, LeftMarginParameter,
//                 RightMarginParameter, TopMarginParameter="name" (the page's width and margins)>
//       <PageHeaderBand|ReportTitleBand|DataBand DataSource="Fonte"|ReportSummaryBand|PageFooterBand Height="mm">
//         <TextObject Left Top Width Height Text="Chave: [Chave] [Fonte.Campo]" Font="Arial, 8, Bold"
//                     HorzAlign="Left|Center|Right" Border="true" CanGrow="true" Format="N2" (numbers)
//                     PrintIf="param" (printed only when the parameter is true or not empty)/>
//         <PictureObject Left Top Width Height Parameter="logo"/>  (an image file named by a parameter)
// Prepare lays the bands out in pages; Export writes them as a PDF through iTextSharp, Print sends
// them to a printer through System.Drawing.Printing, Mostrar shows them in a window and Editar
// (the designer's plain stand-in) shows the layout and its parameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using iTextSharp.text.pdf;

namespace EFRel
{
    /// <summary>
    /// A report parameter as GetParameter returns it.
    /// </summary>
    public class Parametro
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// Printer settings used by Print.
    /// </summary>
    public class PrintSettings
    {
        public int Copies { get; set; } = 1;
        public string PrinterName { get; set; }
        public bool Collate { get; set; }
        public bool PrintToFile { get; set; }
        public Duplex Duplex { get; set; } = Duplex.Default;
        public bool ShowDialog { get; set; }
    }

    public class Relatorio : IDisposable
    {
        private const float PontosPorMm = 72f / 25.4f;
        private static readonly Regex Expressao = new Regex(@"\[([A-Za-z_][A-Za-z0-9_]*)(?:\.([A-Za-z_][A-Za-z0-9_]*))?\]");

        private XDocument layout;
        private string arquivoLayout;
        private readonly Dictionary<string, object> parametros = new Dictionary<string, object>();
        private readonly Dictionary<string, IEnumerable> dados = new Dictionary<string, IEnumerable>();
        private List<Pagina> paginas = new List<Pagina>();
        // The page being prepared: its left and top margins (mm) and the factor that fits the
        // objects' Left and Width to its width.
        private float esquerda, superior, escala;

        public string FileName { get; set; }
        public PrintSettings PrintSettings { get; } = new PrintSettings();

        public void Load(string arquivo)
        {
            arquivoLayout = arquivo;
            layout = XDocument.Load(arquivo);
            foreach (XElement p in layout.Descendants("Parameter"))
            {
                if (p.Attribute("Value") != null && !parametros.ContainsKey((string)p.Attribute("Name")))
                {
                    parametros[(string)p.Attribute("Name")] = (string)p.Attribute("Value");
                }
            }
        }

        public void DefinirParametros(string nome, object valor)
        {
            parametros[nome] = valor;
        }

        public void RegistrarDados(IEnumerable lista, string nome)
        {
            dados[nome] = lista;
        }

        /// <summary>
        /// A parameter set by DefinirParametros or declared in the layout; null when neither.
        /// </summary>
        public Parametro GetParameter(string nome)
        {
            bool declarado = layout != null && layout.Descendants("Parameter").Any(p => (string)p.Attribute("Name") == nome);
            if (!parametros.ContainsKey(nome) && !declarado)
            {
                return null;
            }
            parametros.TryGetValue(nome, out object valor);
            return new Parametro { Name = nome, Value = valor };
        }

        #region Preparação

        private class Item
        {
            public RectangleF Area;
            public List<string> Linhas;
            public string Fonte = "Arial";
            public float Tamanho = 8;
            public bool Negrito;
            public string Alinhamento = "Left";
            public bool Borda;
            public byte[] Imagem;
        }

        private class Pagina
        {
            public float Largura;
            public float Altura;
            public List<Item> Itens = new List<Item>();
        }

        /// <summary>
        /// Lays the bands out in pages with the current parameters and data.
        /// </summary>
        public void Prepare()
        {
            if (layout == null)
            {
                throw new InvalidOperationException("Nenhum layout carregado");
            }
            paginas = new List<Pagina>();
            foreach (XElement pagina in layout.Root.Elements("ReportPage"))
            {
                PreparaPagina(pagina);
            }
        }

        private void PreparaPagina(XElement modelo)
        {
            float largura = Numero(modelo, "PaperWidth", 210);
            float altura = Numero(modelo, "PaperHeight", 297);
            float margem = Numero(modelo, "Margin", 10);
            // The width and the left, right and top margins can come from parameters (the paper
            // roll in the settings); the objects, laid out for the layout's own width, are then
            // fitted to the width between the new margins.
            float desenho = largura - 2 * margem;
            largura = Medida(modelo, "WidthParameter", largura, 1);
            esquerda = Medida(modelo, "LeftMarginParameter", margem, 0);
            superior = Medida(modelo, "TopMarginParameter", margem, 0);
            float conteudo = largura - esquerda - Medida(modelo, "RightMarginParameter", margem, 0);
            escala = conteudo / desenho;
            bool ilimitada = (string)modelo.Attribute("UnlimitedHeight") == "true";
            XElement cabecalho = modelo.Element("PageHeaderBand");
            XElement rodape = modelo.Element("PageFooterBand");

            // Each band becomes its laid-out items plus its height; a DataBand gives one per row.
            var faixas = new List<(List<Item> itens, float altura)>();
            foreach (XElement banda in modelo.Elements().Where(b => b != cabecalho && b != rodape))
            {
                if (banda.Name.LocalName == "DataBand")
                {
                    dados.TryGetValue((string)banda.Attribute("DataSource") ?? "", out IEnumerable linhas);
                    foreach (object linha in linhas ?? new object[0])
                    {
                        faixas.Add(Banda(banda, conteudo, linha));
                    }
                }
                else
                {
                    faixas.Add(Banda(banda, conteudo, null));
                }
            }

            var topo = cabecalho == null ? (new List<Item>(), 0f) : Banda(cabecalho, conteudo, null);
            var baixo = rodape == null ? (new List<Item>(), 0f) : Banda(rodape, conteudo, null);
            if (ilimitada)
            {
                altura = superior + margem + topo.Item2 + baixo.Item2 + faixas.Sum(f => f.altura);
                string parametroAltura = (string)modelo.Attribute("HeightParameter");
                if (parametroAltura != null)
                {
                    parametros[parametroAltura] = altura;
                }
            }

            Pagina atual = null;
            float y = 0;
            float limite = altura - margem - baixo.Item2;
            foreach (var faixa in faixas)
            {
                if (atual == null || (y + faixa.altura > limite && y > superior + topo.Item2))
                {
                    atual = NovaPagina(largura, altura, margem, topo, baixo);
                    y = superior + topo.Item2;
                }
                Posiciona(atual, faixa.itens, esquerda, y);
                y += faixa.altura;
            }
            if (atual == null)
            {
                NovaPagina(largura, altura, margem, topo, baixo);
            }
        }

        private Pagina NovaPagina(float largura, float altura, float margem, (List<Item>, float) topo, (List<Item>, float) baixo)
        {
            Pagina pagina = new Pagina { Largura = largura, Altura = altura };
            Posiciona(pagina, topo.Item1, esquerda, superior);
            Posiciona(pagina, baixo.Item1, esquerda, altura - margem - baixo.Item2);
            paginas.Add(pagina);
            return pagina;
        }

        private static void Posiciona(Pagina pagina, List<Item> itens, float x, float y)
        {
            foreach (Item item in itens)
            {
                pagina.Itens.Add(new Item
                {
                    Area = new RectangleF(item.Area.X + x, item.Area.Y + y, item.Area.Width, item.Area.Height),
                    Linhas = item.Linhas, Fonte = item.Fonte, Tamanho = item.Tamanho, Negrito = item.Negrito,
                    Alinhamento = item.Alinhamento, Borda = item.Borda, Imagem = item.Imagem
                });
            }
        }

        /// <summary>
        /// Fills one band's objects; a CanGrow text taller than its box grows, pushes the
        /// objects below it down by as much, and makes the band grow.
        /// </summary>
        private (List<Item>, float) Banda(XElement banda, float largura, object linha)
        {
            var itens = new List<Item>();
            float altura = Numero(banda, "Height", 5);
            var crescimentos = new List<(float fundo, float mais)>();
            foreach (XElement objeto in banda.Elements())
            {
                string condicao = (string)objeto.Attribute("PrintIf");
                if (condicao != null && !Verdadeiro(parametros.TryGetValue(condicao, out object v) ? v : null))
                {
                    continue;
                }
                float topo = Numero(objeto, "Top", 0);
                var area = new RectangleF(Numero(objeto, "Left", 0) * escala, topo + crescimentos.Where(c => c.fundo <= topo).Sum(c => c.mais),
                    Numero(objeto, "Width", largura / escala) * escala, Numero(objeto, "Height", 5));
                Item item = new Item { Area = area, Borda = (string)objeto.Attribute("Border") == "true" };
                if (objeto.Name.LocalName == "PictureObject")
                {
                    parametros.TryGetValue((string)objeto.Attribute("Parameter") ?? "", out object caminho);
                    item.Imagem = LeImagem(caminho as string);
                    if (item.Imagem == null && !item.Borda)
                    {
                        continue;
                    }
                    item.Linhas = new List<string>();
                }
                else
                {
                    string[] fonte = ((string)objeto.Attribute("Font") ?? "Arial, 8").Split(',');
                    item.Fonte = fonte[0].Trim();
                    item.Tamanho = float.Parse(fonte.Length > 1 ? fonte[1].Trim() : "8", CultureInfo.InvariantCulture);
                    item.Negrito = fonte.Length > 2 && fonte[2].Trim() == "Bold";
                    item.Alinhamento = (string)objeto.Attribute("HorzAlign") ?? "Left";
                    string texto = Expande((string)objeto.Attribute("Text") ?? objeto.Value, linha, (string)objeto.Attribute("Format"));
                    item.Linhas = Quebra(texto, BaseFonte(item), item.Tamanho, area.Width - 1);
                    float necessaria = item.Linhas.Count * AlturaLinha(item) + 1;
                    if ((string)objeto.Attribute("CanGrow") == "true" && necessaria > area.Height)
                    {
                        crescimentos.Add((topo + area.Height, necessaria - area.Height));
                        item.Area.Height = necessaria;
                    }
                }
                altura = Math.Max(altura, item.Area.Bottom);
                itens.Add(item);
            }
            return (itens, altura);
        }

        private static bool Verdadeiro(object valor)
        {
            return valor is bool b ? b : valor != null && valor.ToString() != "" && valor.ToString() != "0";
        }

        /// <summary>
        /// Replaces [Nome] with a parameter and [Fonte.Campo] with a field of the band's row.
        /// </summary>
        private string Expande(string texto, object linha, string formato)
        {
            return Expressao.Replace(texto, m =>
            {
                object valor = null;
                if (m.Groups[2].Success)
                {
                    if (linha != null)
                    {
                        var propriedade = linha.GetType().GetProperty(m.Groups[2].Value);
                        var campo = linha.GetType().GetField(m.Groups[2].Value);
                        valor = propriedade != null ? propriedade.GetValue(linha) : campo?.GetValue(linha);
                    }
                }
                else
                {
                    parametros.TryGetValue(m.Groups[1].Value, out valor);
                }
                if (formato != null && (valor is double || valor is float || valor is decimal))
                {
                    return ((IFormattable)valor).ToString(formato, CultureInfo.CurrentCulture);
                }
                return valor?.ToString() ?? "";
            });
        }

        private static byte[] LeImagem(string caminho)
        {
            if (string.IsNullOrWhiteSpace(caminho) || !File.Exists(caminho))
            {
                return null;
            }
            try
            {
                // Re-encoded as PNG so both the PDF writer and System.Drawing take any format.
                using (var origem = Image.FromStream(new MemoryStream(File.ReadAllBytes(caminho))))
                using (var saida = new MemoryStream())
                {
                    origem.Save(saida, System.Drawing.Imaging.ImageFormat.Png);
                    return saida.ToArray();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static BaseFont BaseFonte(Item item)
        {
            string nome = item.Fonte.IndexOf("Courier", StringComparison.OrdinalIgnoreCase) >= 0 ? (item.Negrito ? BaseFont.COURIER_BOLD : BaseFont.COURIER) :
                item.Fonte.IndexOf("Times", StringComparison.OrdinalIgnoreCase) >= 0 ? (item.Negrito ? BaseFont.TIMES_BOLD : BaseFont.TIMES_ROMAN) :
                (item.Negrito ? BaseFont.HELVETICA_BOLD : BaseFont.HELVETICA);
            return BaseFont.CreateFont(nome, BaseFont.WINANSI, BaseFont.NOT_EMBEDDED);
        }

        private static float AlturaLinha(Item item)
        {
            return item.Tamanho * 1.2f / PontosPorMm;
        }

        /// <summary>
        /// Splits the text at its line breaks, then wraps each line at word boundaries to fit the
        /// width (mm).
        /// </summary>
        private static List<string> Quebra(string texto, BaseFont fonte, float tamanho, float largura)
        {
            Func<string, bool> cabe = t => fonte.GetWidthPoint(t, tamanho) / PontosPorMm <= largura;
            var linhas = new List<string>();
            foreach (string paragrafo in texto.Replace("\r", "").Split('\n'))
            {
                string atual = "";
                foreach (string inteira in paragrafo.Split(' '))
                {
                    string palavra = inteira;
                    if (atual.Length > 0 && !cabe(atual + " " + palavra))
                    {
                        linhas.Add(atual);
                        atual = "";
                    }
                    // A word wider than the box is cut where it reaches the edge.
                    while (atual.Length == 0 && palavra.Length > 1 && !cabe(palavra))
                    {
                        int corte = palavra.Length - 1;
                        while (corte > 1 && !cabe(palavra.Substring(0, corte)))
                        {
                            corte--;
                        }
                        linhas.Add(palavra.Substring(0, corte));
                        palavra = palavra.Substring(corte);
                    }
                    atual = atual.Length == 0 ? palavra : atual + " " + palavra;
                }
                linhas.Add(atual);
            }
            return linhas;
        }

        /// <summary>
        /// The number held by the parameter that the attribute names, when it is at least minimo;
        /// padrao otherwise.
        /// </summary>
        private float Medida(XElement e, string atributo, float padrao, float minimo)
        {
            string nome = (string)e.Attribute(atributo);
            return nome != null && parametros.TryGetValue(nome, out object valor)
                && float.TryParse(Convert.ToString(valor, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out float numero)
                && numero >= minimo ? numero : padrao;
        }

        private static float Numero(XElement e, string nome, float padrao)
        {
            string valor = (string)e.Attribute(nome);
            return valor == null ? padrao : float.Parse(valor, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Saídas

        /// <summary>
        /// Writes the prepared pages to caminho + ".pdf".
        /// </summary>
        public void Export(string caminho)
        {
            Prepare();
            using (var arquivo = new FileStream(caminho + ".pdf", FileMode.Create))
            {
                var documento = new iTextSharp.text.Document();
                PdfWriter escritor = PdfWriter.GetInstance(documento, arquivo);
                foreach (Pagina pagina in paginas)
                {
                    documento.SetPageSize(new iTextSharp.text.Rectangle(pagina.Largura * PontosPorMm, pagina.Altura * PontosPorMm));
                    if (documento.IsOpen())
                    {
                        documento.NewPage();
                    }
                    else
                    {
                        documento.Open();
                    }
                    PdfContentByte cb = escritor.DirectContent;
                    float alturaPt = pagina.Altura * PontosPorMm;
                    foreach (Item item in pagina.Itens)
                    {
                        float x = item.Area.X * PontosPorMm;
                        float topo = alturaPt - item.Area.Y * PontosPorMm;
                        float larg = item.Area.Width * PontosPorMm;
                        float alt = item.Area.Height * PontosPorMm;
                        if (item.Borda)
                        {
                            cb.SetLineWidth(0.5f);
                            cb.Rectangle(x, topo - alt, larg, alt);
                            cb.Stroke();
                        }
                        if (item.Imagem != null)
                        {
                            var imagem = iTextSharp.text.Image.GetInstance(item.Imagem);
                            imagem.ScaleToFit(larg, alt);
                            imagem.SetAbsolutePosition(x, topo - imagem.ScaledHeight);
                            cb.AddImage(imagem);
                            continue;
                        }
                        BaseFont fonte = BaseFonte(item);
                        float linhaPt = AlturaLinha(item) * PontosPorMm;
                        cb.BeginText();
                        cb.SetFontAndSize(fonte, item.Tamanho);
                        for (int i = 0; i < item.Linhas.Count; i++)
                        {
                            float y = topo - (i + 1) * linhaPt + item.Tamanho * 0.2f;
                            int alinhamento = item.Alinhamento == "Center" ? PdfContentByte.ALIGN_CENTER : item.Alinhamento == "Right" ? PdfContentByte.ALIGN_RIGHT : PdfContentByte.ALIGN_LEFT;
                            float xl = alinhamento == PdfContentByte.ALIGN_CENTER ? x + larg / 2 : alinhamento == PdfContentByte.ALIGN_RIGHT ? x + larg - 1 : x + 1;
                            cb.ShowTextAligned(alinhamento, item.Linhas[i], xl, y, 0);
                        }
                        cb.EndText();
                    }
                }
                documento.Close();
            }
        }

        /// <summary>
        /// Draws one page; k is the number of the Graphics' units in a millimetre (libgdiplus
        /// misplaces text under the millimetre page unit, so the scale is applied here).
        /// </summary>
        private static void Desenha(Graphics g, Pagina pagina, float k)
        {
            foreach (Item item in pagina.Itens)
            {
                RectangleF area = new RectangleF(item.Area.X * k, item.Area.Y * k, item.Area.Width * k, item.Area.Height * k);
                if (item.Borda)
                {
                    g.DrawRectangle(new Pen(Color.Black, 0.2f * k), area.X, area.Y, area.Width, area.Height);
                }
                if (item.Imagem != null)
                {
                    using (var imagem = Image.FromStream(new MemoryStream(item.Imagem)))
                    {
                        float escala = Math.Min(area.Width / imagem.Width, area.Height / imagem.Height);
                        g.DrawImage(imagem, area.X, area.Y, imagem.Width * escala, imagem.Height * escala);
                    }
                    continue;
                }
                using (var fonte = new Font(item.Fonte, item.Tamanho * k / PontosPorMm, item.Negrito ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel))
                {
                    float linha = AlturaLinha(item) * k;
                    for (int i = 0; i < item.Linhas.Count; i++)
                    {
                        float largura = g.MeasureString(item.Linhas[i], fonte).Width;
                        float x = item.Alinhamento == "Center" ? area.X + (area.Width - largura) / 2 :
                            item.Alinhamento == "Right" ? area.Right - k - largura : area.X + k;
                        g.DrawString(item.Linhas[i], fonte, Brushes.Black, x, area.Y + i * linha);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the pages to PrintSettings' printer; preparar lays them out first.
        /// </summary>
        public void Print(bool preparar)
        {
            if (preparar || paginas.Count == 0)
            {
                Prepare();
            }
            using (var documento = new PrintDocument())
            {
                documento.DocumentName = FileName ?? "Relatorio";
                if (!string.IsNullOrEmpty(PrintSettings.PrinterName))
                {
                    documento.PrinterSettings.PrinterName = PrintSettings.PrinterName;
                }
                documento.PrinterSettings.Copies = (short)Math.Max(1, PrintSettings.Copies);
                documento.PrinterSettings.Collate = PrintSettings.Collate;
                documento.PrinterSettings.PrintToFile = PrintSettings.PrintToFile;
                documento.PrinterSettings.Duplex = PrintSettings.Duplex;
                if (PrintSettings.ShowDialog)
                {
                    using (var dialogo = new PrintDialog { Document = documento })
                    {
                        if (dialogo.ShowDialog() != DialogResult.OK)
                        {
                            return;
                        }
                    }
                }
                int indice = 0;
                // Mono lays the whole job out by DefaultPageSettings and passes its size to CUPS,
                // so the page's size goes there too, not only per page. (With Landscape instead,
                // CUPS turns each page and cairo's PostScript turns back only the first.)
                Action<PageSettings, Pagina> folha = (ajustes, p) =>
                {
                    ajustes.PaperSize = new PaperSize("Relatorio", (int)(p.Largura / 0.254f), (int)(p.Altura / 0.254f));
                    ajustes.Margins = new Margins(0, 0, 0, 0);
                };
                folha(documento.DefaultPageSettings, paginas[0]);
                documento.QueryPageSettings += (s, e) => folha(e.PageSettings, paginas[indice]);
                documento.PrintPage += (s, e) =>
                {
                    // The page goes as an image: libgdiplus misplaces text drawn on a printer.
                    e.Graphics.PageUnit = GraphicsUnit.Display;
                    using (Bitmap bmp = Imagem(paginas[indice], 200))
                    {
                        e.Graphics.DrawImage(bmp, 0, 0, paginas[indice].Largura / 0.254f, paginas[indice].Altura / 0.254f);
                    }
                    indice++;
                    e.HasMorePages = indice < paginas.Count;
                };
                documento.Print();
            }
        }

        private static Bitmap Imagem(Pagina pagina, float dpi)
        {
            float escala = dpi / 25.4f;
            var bmp = new Bitmap((int)(pagina.Largura * escala), (int)(pagina.Altura * escala));
            bmp.SetResolution(dpi, dpi);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                g.PageUnit = GraphicsUnit.Pixel;
                Desenha(g, pagina, escala);
            }
            return bmp;
        }

        /// <summary>
        /// Shows the prepared pages in a window and returns when it is closed.
        /// </summary>
        public void Mostrar()
        {
            Prepare();
            using (var janela = new Form { Text = "Visualização - " + (FileName ?? Path.GetFileNameWithoutExtension(arquivoLayout)), Width = 860, Height = 900, StartPosition = FormStartPosition.CenterScreen })
            {
                var painel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false, BackColor = Color.Gray };
                foreach (Pagina pagina in paginas)
                {
                    Bitmap bmp = Imagem(pagina, 96);
                    painel.Controls.Add(new PictureBox { Image = bmp, Size = bmp.Size, Margin = new Padding(10) });
                }
                janela.Controls.Add(painel);
                janela.ShowDialog();
            }
        }

        /// <summary>
        /// The designer's plain stand-in: shows the layout file and the parameters it was given.
        /// </summary>
        public void Editar()
        {
            using (var janela = new Form { Text = "Editor - " + arquivoLayout, Width = 800, Height = 600, StartPosition = FormStartPosition.CenterScreen })
            {
                var grade = new DataGridView { Dock = DockStyle.Right, Width = 320, ReadOnly = true, ColumnCount = 2, RowHeadersVisible = false };
                grade.Columns[0].HeaderText = "Parâmetro";
                grade.Columns[1].HeaderText = "Valor";
                foreach (var p in parametros)
                {
                    grade.Rows.Add(p.Key, p.Value?.ToString() ?? "");
                }
                janela.Controls.Add(new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Text = layout?.ToString() ?? "" });
                janela.Controls.Add(grade);
                janela.ShowDialog();
            }
        }

        #endregion

        public void Dispose()
        {
            paginas.Clear();
        }
    }
}
