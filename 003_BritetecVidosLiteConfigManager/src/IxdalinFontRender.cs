/*
 * Measures a chosen font family over a grid of scales, styles and rem sizes, picking for each
 * combination the pixel size whose rendered glyph height comes closest to the target. It shows the
 * results in a form and exports them as a PNG, an HTML table or generated C# source. GetFontSize
 * computes the grid once and caches it in fonts, and UpdateFont clears that cache when the font
 * name changes. Render, FillFontHTML and FillFont all read the cached list. Glyph height and top
 * offset come from drawing foxtext onto a bitmap and scanning its pixels.
 */
namespace Britetec.VidosLite.ConfigManager {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;

    using Britetec.VidosLite.ConfigManager.Design;
    using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
    using TextBox = System.Windows.Forms.TextBox;

    public class IxdalinFontRender : Form {
        private Bitmap bm;
        /// <summary>
        /// Pixels per rem: a base size of 24 is stored as REM 24 / 16 = 1.5.
        /// </summary>
        private const float Size_1REM = 16;

        private Random rnd = new Random();

        private float xOffset = 5;
        /// <summary>
        /// Scales, Styles and Sizes span the measured grid: 6 × 3 × 10 = 180 FontData entries,
        /// ordered by scale, then style, then size.
        /// </summary>
        private float[] Scales = new[] { 0.625f, 0.75f, 1f, 1.5f, 2f, 3f };
        private float[] Sizes = new float[] { 8f, 9f, 10f, 11f, 12f, 14f, 16f, 20f, 24f, 32f };
        private FontStyle[] Styles = new[] { FontStyle.Regular, FontStyle.Bold, FontStyle.Italic };

        public IxdalinFontRender() {
            InitializeComponent();

            // A placeholder image shown until Render replaces bm; onSavePNG saves whatever bm
            // currently holds.
            bm = new Bitmap(100, 100);
            m_image.Image = bm;
            m_renderText.Text = foxtext;
            m_testString.Text = "XYZ";
            m_fontName.TextChanged += UpdateFont;
            UpdateFont(null, null);
        }

        /// <summary>
        /// Falls back to the form's own font family when the name lookup returns null. Both text
        /// boxes get one new Font at the previous size and unit. The old font is disposed unless it
        /// is the form's Font. Setting fonts to null makes the next GetFontSize measure again with
        /// the new family.
        /// </summary>
        private void UpdateFont(object sender, EventArgs e) {
            var ff = IxdalinFonts.GetFontFamily(m_fontName.Text);
            if (ff == null) {
                ff = Font.FontFamily;
            }

            var old = m_renderText.Font;
            m_renderText.Font = m_testString.Font = new Font(ff, m_renderText.Font.Size, m_renderText.Font.Unit);
            if (old != Font) {
                old.Dispose();
            }
            fonts = null;
        }

        /// <summary>
        /// Writes one header row per family, scale and style group, then one row per size. The row
        /// shows rem, pixel size rounded up, measured letter height, top offset and line height
        /// rounded up, followed by a sample styled with the family and style name and the chosen
        /// pixel size.
        /// </summary>
        private void FillFontHTML(StringBuilder sb) {
            sb.AppendLine("<html><head><title>FONTS</title>" +
                "<link rel=\"stylesheet\" type=\"text/css\" href=\"fonts.css\">" +
                "<link rel=\"stylesheet\" type=\"text/css\" href=\"bootstrap.min.css\">" +
                "</head><body>" +
                "<table class=\"table table-striped\">");
            sb.AppendLine("<thead class=\"thead-dark\">" +
                "<tr>" +
                "<th scope=\"col\">Size [rem]</th>" +
                "<th scope=\"col\">Font size[px]</th>" +
                "<th scope=\"col\">Letter height [px]</th>" +
                "<th scope=\"col\">Offset top[px]</th>" +
                "<th scope=\"col\">Font height[px]</th>" +
                "<th></th>" +
                "</tr>" +
                "</thead>");
            sb.AppendLine("<tbody>");

            foreach (var item in GetFontSize().GroupBy(x => x.FontFamilyName + " " + x.Scale + " " + x.Style.ToString())) {
                sb.AppendFormat("<tr class=\"table-primary\"><td colspan=\"6\">{0}</td></tr>", item.Key);
                foreach (var line in item) {
                    var t = @"<tr><td>{0:0.###}</td><td>{1:0}</td><td>{2:0}</td><td>{3:0}</td><td>{4:0}</td><td style=""font-family: '{5}'; font-size: {6}px;"">{7}</td></tr>";
                    var tt = string.Format(t,
                        line.REM,
                        Math.Ceiling(line.FontSize), line.LetterHeight, line.LetterOffset, Math.Ceiling((double)line.FontSizeTotal),
                        line.FontFamilyName + " " + line.Style.ToString(), line.FontSize,
                        m_renderText.Text);

                    sb.AppendLine(tt);
                }
            }

            sb.AppendLine("</tbody>");
            sb.AppendLine("</table></body></html>");
        }


        private string GetRemName(float size, FontStyle style) {
            return string.Format("{0}_{1:0.000}", style.ToString(), size).Replace(".", "_");
        }

        /// <summary>
        /// Emits C# source: an interface with one rem-keyed dictionary per style, then one class
        /// per scale that fills those dictionaries, then a registry mapping each scale to an
        /// instance. Class names drop spaces and dots, so family "A B" at scale 0.625 becomes
        /// "ABScale0625". The keys of classNames come from GroupBy, so Add meets no duplicate key.
        /// </summary>
        private void FillFont(StringBuilder sb) {
            // Generate CS
            sb.AppendLine("public interface IIxdalinFont {\r\n");
            foreach (var item in Styles) {
                sb.AppendLine("\tDictionary<float, FontInfo> " + item.ToString() + " { get; }");
            }
            sb.AppendLine("}\r\n");

            var scaleGroup = GetFontSize().GroupBy(x => x.ScaleNumeric);
            var classNames = new Dictionary<float, string>();

            foreach (var fontScale in scaleGroup) {
                var className = string.Format("{0}Scale{1:0.###}", fontScale.FirstOrDefault().FontFamilyName.Replace(" ", ""), fontScale.Key).Replace(".", "");
                classNames.Add(fontScale.Key, className);
                sb.AppendLine("public sealed class " + className + " : IIxdalinFont {\r\n");

                foreach (var item in Styles) {
                    sb.AppendLine(string.Empty);
                    var fontCollection = string.Format("m_{0}", item.ToString());

                    sb.AppendLine("\t Dictionary<float, FontInfo> " + fontCollection + " = new  Dictionary<float, FontInfo>(){");

                    foreach (var line in fontScale.Where(f => f.Style == item)) {
                        var t = @"new FontInfo(new Font(""{0}"", {1:0.0}f, FontStyle.{2}), (int){3}, (int){4})";
                        var tt = string.Format(t,
                            line.FontFamilyName,
                            line.FontSize,
                            line.Style.ToString(), (int)line.LetterHeight, (int)line.LetterOffset
                        );

                        // Each entry maps the rem value to a FontInfo built from the chosen pixel
                        // size and the measured height and offset, cast to int.
                        sb.AppendLine("\t\t{" + string.Format("{0:0.###}f", line.REM) + ", " + tt + "},");
                    }
                    sb.AppendLine("\t };");

                    sb.AppendLine("\t public Dictionary<float, FontInfo> " + item.ToString() + " { get {return " + fontCollection + "; } }");
                }
                sb.AppendLine("}");
            }

            sb.AppendLine("public sealed class IxdalinFontsScaled {\r\n");
            sb.AppendLine("\tpublic static Dictionary<float, IIxdalinFont> Fonts = new  Dictionary<float, IIxdalinFont>(){");
            foreach (var item in classNames) {
                sb.AppendLine("\t\t{" + string.Format("{0:0.000}f", item.Key) + ", new " + item.Value + "()},");
            }
            sb.AppendLine("\t};");
            sb.AppendLine("}");
        }

        /// <summary>
        /// Draws every measured entry in its own font. A 16px label is drawn whenever the scale or
        /// style changes, and y then advances 48px. After each entry y advances by its line height,
        /// and the widest measured line is tracked. If the drawing overflows the picture box, the
        /// box is resized to the content and Render runs again; the second pass uses the same
        /// cached data, so it fits and ends.
        /// </summary>
        private void Render() {
            var maxWidth = 0f;

            m_image.Image = null;

            if (bm != null) {
                bm.Dispose();
            }

            bm = new Bitmap(m_image.Width, m_image.Height);


            var y = 0f;
            using (Graphics g = Graphics.FromImage(bm)) {

                g.Clear(Color.White);
                var sizes = GetFontSize();

                using (var sb = new SolidBrush(Color.Black)) {
                    string lastScale = null;
                    // A value outside Styles, so the first entry always counts as a change and
                    // gets a label.
                    FontStyle lastStyle = (FontStyle)255;
                    foreach (var item in sizes) {
                        var newLine = false;
                        if (lastScale != item.Scale) {
                            newLine = true;
                        }
                        if (item.Style != lastStyle) {
                            newLine = true;
                        }

                        if (newLine) {
                            var size = Size_1REM;
                            using (var f = new Font(item.FontFamily, size, item.Style, GraphicsUnit.Pixel)) {
                                g.DrawString(item.FontFamilyName + " " + item.Style.ToString() + " " + item.Scale, f, sb, 0, y + Font.Height);

                            }

                            y += size * 3;
                        }

                        lastScale = item.Scale;
                        lastStyle = item.Style;

                        using (var f = new Font(item.FontFamily, item.FontSize, item.Style, GraphicsUnit.Pixel)) {
                            var t = string.Format("Size: {0:0.00}rem Height: {1:0}px Offset top: {2:0}px Font size: {3:0.##}px Font height: {4:0.##}px ",
                                item.REM, item.LetterHeight, item.LetterOffset, item.FontSize, item.FontSizeTotal)
                                + m_renderText.Text;
                            g.DrawString(t, f, sb, xOffset, y);
                            var sz = TextRenderer.MeasureText(t, f, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.NoPadding);

                            if (sz.Width > maxWidth) {
                                maxWidth = sz.Width;
                            }

                            y += item.FontSizeTotal;
                        }
                    }
                }
            }

            // Height and width are both set to the measured content. Example: for 3000px of height
            // and 800px of width on a 959×706 box, the box becomes 800 wide and 3000 tall.
            if (m_image.Height < (int)y || m_image.Width < (int)maxWidth) {
                m_image.Height = (int)y;
                m_image.Width = (int)maxWidth;
                Render();
                return;
            }

            m_image.Image = bm;
            m_image.Invalidate();
        }

        public struct FontData {
            public string Scale;
            public float ScaleNumeric;
            public FontFamily FontFamily;
            public string FontFamilyName;
            public FontStyle Style;
            public float REM;
            public float DefinedLetterHeight;
            public float LetterHeight;
            public float LetterOffset;
            public float FontSize;
            public float FontSizeTotal;
            public FontData(float scale, FontFamily fontFamily, FontStyle style, float rem, float letterDefined, float letterHeightMeasured, float letterOffset, float fontSize, float fontSizeTotal) {
                this.ScaleNumeric = scale;
                this.Scale = string.Format("@{0:0.###}x ", scale);
                this.Style = style;
                this.REM = rem;
                this.FontFamily = fontFamily;
                this.FontFamilyName = fontFamily.Name;
                this.DefinedLetterHeight = letterDefined;
                this.LetterHeight = letterHeightMeasured;
                this.LetterOffset = letterOffset;
                this.FontSize = fontSize;
                this.FontSizeTotal = fontSizeTotal;
            }
        }

        /// <summary>
        /// The type that the source generated by FillFont builds, pairing a font with its measured
        /// glyph height and top offset.
        /// </summary>
        public class FontInfo {
            public Font Font;
            public int LetterHeight;
            public int LetterOffsetTop;
            public FontInfo(Font font, int letterHeight, int letterOffsetTop) {
                this.Font = font;
                this.LetterHeight = letterHeight;
                this.LetterOffsetTop = letterOffsetTop;
            }
        }
        private List<FontData> fonts;

        /// <summary>
        /// Returns the cached list when present. For each cell the target is ceil(size × scale);
        /// for example 14 × 0.75 = 10.5 → 11. Pixel sizes from the target up to just under 1.5× the
        /// target are tried, here 11 through 16. The one whose measured glyph height is nearest 11
        /// is kept, and on a tie the smaller size wins because the comparison is strict. The
        /// smallest target is ceil(8 × 0.625) = 5, so the range is never empty and best is always
        /// set.
        /// </summary>
        public List<FontData> GetFontSize() {
            if (fonts != null) {
                return fonts;
            }
            var g = this.CreateGraphics();
            g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;

            var format = System.Drawing.StringFormat.GenericTypographic;
            format.FormatFlags |= System.Drawing.StringFormatFlags.MeasureTrailingSpaces;

            g.PageUnit = System.Drawing.GraphicsUnit.Pixel;
            g.Dispose();
            fonts = new List<FontData>();
            foreach (var scale in Scales) {
                foreach (var s in this.Styles) {
                    foreach (var size in this.Sizes) {
                        var lastFontSize = (float)Math.Ceiling(size * scale);
                        var linefonts = new List<FontData>();
                        for (float newSize = lastFontSize; newSize < lastFontSize * 1.5; newSize++) {
                            using (var f = new Font(m_renderText.Font.FontFamily, newSize, s, GraphicsUnit.Pixel)) {
                                float off;
                                linefonts.Add(new FontData(scale, f.FontFamily, s, size / Size_1REM, lastFontSize, GetLetterHeight(f, out off), off, newSize, f.GetHeight()));
                            }
                        }


                        FontData best = new FontData();
                        float diffBest = float.MaxValue;
                        foreach (var fontAtempt in linefonts) {
                            var diff = Math.Abs(fontAtempt.DefinedLetterHeight - fontAtempt.LetterHeight);
                            if (diff < diffBest) {
                                diffBest = diff;
                                best = fontAtempt;
                            }
                        }

                        fonts.Add(best);
                    }

                }
            }

            return fonts;
        }

        /// <summary>
        /// Draws foxtext at the origin on a white square of side max(120, 2 × line height) and
        /// scans every pixel. It records the first and last rows holding any non-white pixel, so
        /// antialiased grey counts as ink. Ink in rows 12 through 31 gives offset 12 and height 31
        /// + 1 − 12 = 20. A blank bitmap returns 0 and leaves offset at −1.
        /// </summary>
        private float GetLetterHeight(Font f, out float offset) {
            offset = -1;
            // the glyph is drawn at 0,0: twice the font's line height holds it at any size
            int side = Math.Max(120, (int)Math.Ceiling(f.GetHeight()) * 2);
            using (Bitmap bm = new Bitmap(side, side)) {
                using (Graphics g = Graphics.FromImage(bm)) {

                    using (var sb = new SolidBrush(Color.Black)) {
                        g.Clear(Color.White);
                        g.DrawString(foxtext, f, sb, 0, 0);
                    }

                    int y = int.MaxValue;
                    int yy = 0;
                    for (int j = 0; j < bm.Height; j++) {
                        for (int i = 0; i < bm.Width; i++) {
                            var c = bm.GetPixel(i, j);
                            // GetPixel returns an unnamed ARGB colour, which never equals the
                            // named Color.White, so the ARGB comparison is what recognises
                            // background pixels.
                            if (c != Color.White && c != Color.FromArgb(255, 255, 255, 255)) {
                                if (y > j) {
                                    y = j;
                                }

                                if (yy < j) {
                                    yy = j;
                                }
                            }
                        }
                    }

                    if (y == int.MaxValue && yy == 0) {
                        return 0;
                    }

                    offset = y;
                    return yy + 1 - y;
                }
            }
        }

        /// <summary>
        /// The generated text is built only after the dialog returns OK; a cancelled dialog leaves
        /// nothing written.
        /// </summary>
        private void onSaveCS(object sender, EventArgs e) {
            var sb = new StringBuilder();
            var save = new SaveFileDialog();
            save.Filter = "HTML page (*.html)|*.html*";
            if (save.ShowDialog() == DialogResult.OK) {
                this.FillFont(sb);
                File.WriteAllText(save.FileName, sb.ToString());
            }
        }

        private void onSaveHTML(object sender, EventArgs e) {
            var sb = new StringBuilder();
            var save = new SaveFileDialog();
            save.Filter = "HTML page (*.html)|*.html*";
            if (save.ShowDialog() == DialogResult.OK) {
                this.FillFontHTML(sb);
                File.WriteAllText(save.FileName, sb.ToString());
            }
        }

        private void onSavePNG(object sender, EventArgs e) {
            var save = new SaveFileDialog();
            save.Filter = "Image (*.png)|*.png*";
            if (save.ShowDialog() == DialogResult.OK) {
                this.bm.Save(save.FileName, System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        private void OnRender(object sender, EventArgs e) {
            Render();
        }

        /// <summary>
        /// The sample string drawn by GetLetterHeight for every measurement and shown in
        /// m_renderText at startup.
        /// </summary>
        private static string foxtext = "\uE1F5";

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && this.components != null) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private IContainer components = null;
        private PictureBox m_image;
        private Design.GalvoBex.Button button1;
        private Design.GalvoBex.Button button2;
        private Design.GalvoBex.Button button3;
        private TextBox m_fontName;
        private Design.GalvoBex.Button button4;
        private TextBox m_renderText;
        private TextBox m_testString;

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.m_image = new System.Windows.Forms.PictureBox();
            this.button1 = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
            this.button2 = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
            this.button3 = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
            this.m_fontName = new System.Windows.Forms.TextBox();
            this.button4 = new Britetec.VidosLite.ConfigManager.Design.GalvoBex.Button();
            this.m_renderText = new System.Windows.Forms.TextBox();
            this.m_testString = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_image)).BeginInit();
            this.SuspendLayout();
            // 
            // m_image
            // 
            this.m_image.Location = new System.Drawing.Point(13, 43);
            this.m_image.Name = "m_image";
            this.m_image.Size = new System.Drawing.Size(959, 706);
            this.m_image.TabIndex = 0;
            this.m_image.TabStop = false;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(283, 13);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 1;
            this.button1.Text = "Save PNG";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.onSavePNG);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(364, 12);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 2;
            this.button2.Text = "Save HTML";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.onSaveHTML);
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(445, 12);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(75, 23);
            this.button3.TabIndex = 3;
            this.button3.Text = "Save CS";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.onSaveCS);
            // 
            // m_fontName
            // 
            this.m_fontName.Location = new System.Drawing.Point(13, 12);
            this.m_fontName.Name = "textBox1";
            this.m_fontName.Size = new System.Drawing.Size(181, 20);
            this.m_fontName.TabIndex = 4;
            this.m_fontName.Text = "Ixdalin Sans Regular";
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(201, 12);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(75, 23);
            this.button4.TabIndex = 5;
            this.button4.Text = "Render";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.OnRender);
            // 
            // m_renderText
            // 
            this.m_renderText.Location = new System.Drawing.Point(563, 12);
            this.m_renderText.Name = "m_renderText";
            this.m_renderText.Size = new System.Drawing.Size(220, 20);
            this.m_renderText.TabIndex = 6;
            // 
            // m_testString
            // 
            this.m_testString.Location = new System.Drawing.Point(790, 12);
            this.m_testString.Name = "m_testString";
            this.m_testString.Size = new System.Drawing.Size(182, 20);
            this.m_testString.TabIndex = 7;
            // 
            // IxdalinFontRender
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(984, 761);
            this.Controls.Add(this.m_testString);
            this.Controls.Add(this.m_renderText);
            this.Controls.Add(this.button4);
            this.Controls.Add(this.m_fontName);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.m_image);
            this.Name = "IxdalinFontRender";
            this.Text = "Form1";
            ((System.ComponentModel.ISupportInitialize)(this.m_image)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
