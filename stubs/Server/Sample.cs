// Part of the stand-in for the business-intelligence server (see Program.cs): the sample it serves,
// read from sample.json at start, and the export documents. The documents stand in for the server's
// document renderer: plain text laid out in a small valid file of each format (PDF, DOCX, XLSX, PPTX).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;

// The sample's fields are filled by the JSON reader.
#pragma warning disable CS0649

namespace Server
{
    class Sample
    {
        public string ApiVersion, PortalText;
        public List<User> Users;
        public List<Dim> Dimensions;
        public List<Group> Groups;
        public Dictionary<int, App> Apps;

        public static Sample Load(string path)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, IncludeFields = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            var sample = JsonSerializer.Deserialize<Sample>(File.ReadAllText(path), options);

            foreach (var h in sample.Dimensions.SelectMany(d => d.Hierarchies))
            {
                h.Init();
            }

            sample.Apps = sample.Groups.SelectMany(g => g.Applications).ToDictionary(a => a.Id);
            foreach (var a in sample.Apps.Values)
            {
                a.Root = new Item { Id = 0, Title = a.Title, Items = a.Items };
                int index = 0;
                foreach (var item in a.Root.Descendants())
                {
                    item.Index = item.IsFolder ? 0 : index++;
                }
            }

            return sample;
        }
    }

    class User
    {
        public string Name, Password;
    }

    class Group
    {
        public int Id;
        public string Title;
        public List<App> Applications;
    }

    class App
    {
        public int Id, KpiReport;
        public int? StartReport, StartFolder, Confidentiality;
        public string Title;
        public Db Database;
        public List<Item> Items;
        public Item Root;
    }

    class Db
    {
        public string User, Password;
        public bool PasswordRequired = true;

        public bool Accepts(string user, string password) =>
            user == User && (!PasswordRequired || (password ?? "") == Password);
    }

    /// <summary>
    /// A report, or a folder when it has Items.
    /// </summary>
    class Item
    {
        public int Id, Index;
        public string Title, Kpi, Unit;
        public double Base;
        public bool LowerIsBetter, ShowInFolder;
        public List<int> ShowInFolders;
        public List<Item> Items;

        public bool IsFolder => Items != null;

        public IEnumerable<Item> Descendants() => (Items ?? new List<Item>()).SelectMany(i => i.SelfAndDescendants());

        public IEnumerable<Item> SelfAndDescendants() => new[] { this }.Concat(Descendants());
    }

    class Dim
    {
        public int Id;
        public string Caption;
        public List<Hier> Hierarchies;

        public Hier Hierarchy(int id) =>
            Hierarchies.FirstOrDefault(h => h.Id == id) ?? throw new Fault(85, "Object not found", $"Hierarchy {id} does not exist in dimension {Id}.");
    }

    class Hier
    {
        public int Id, Preload = 1;
        public string Caption, Mode = "single";
        public List<string> Levels, Default;
        public List<El> Elements;
        public readonly List<El> All = new List<El>();
        public readonly Dictionary<string, El> ById = new Dictionary<string, El>();
        public readonly List<List<El>> ByLevel = new List<List<El>>();

        public void Init()
        {
            ByLevel.AddRange(Levels.Select(_ => new List<El>()));
            foreach (var e in Elements)
            {
                Add(e, null, 0);
            }
        }

        void Add(El e, El parent, int level)
        {
            e.Parent = parent;
            e.Level = level;
            All.Add(e);
            ById.Add(e.Id, e);
            ByLevel[level].Add(e);
            foreach (var c in e.Children)
            {
                Add(c, e, level + 1);
            }
            e.Weight = e.Children.Count > 0 ? e.Children.Sum(c => c.Weight) : e.V;
        }
    }

    class El
    {
        public string Id, Caption;
        public double V;
        public List<El> Children = new List<El>();
        public El Parent;
        public int Level;
        public double Weight;
    }

    static class Documents
    {
        public class Section
        {
            public string Title, Figure;
            public List<(string Caption, string Text, double Value)> Rows;
        }

        public class Document
        {
            public byte[] Bytes;
            public string Extension, MimeType;
        }

        /// <summary>
        /// Null for an unknown format. The formats are accepted as the enum names and as the names the
        /// app's screens use, in any case.
        /// </summary>
        public static Document Build(string format, string title, string view, List<Section> sections)
        {
            const string office = "application/vnd.openxmlformats-officedocument.";
            var (extension, mimeType, build) = format.ToLowerInvariant() switch
            {
                "pdf" => (".pdf", "application/pdf", (Func<string, string, List<Section>, byte[]>)Pdf),
                "word" or "docx" => (".docx", office + "wordprocessingml.document", Docx),
                "excel" or "xlsx" => (".xlsx", office + "spreadsheetml.sheet", Xlsx),
                "powerpoint" or "pptx" => (".pptx", office + "presentationml.presentation", Pptx),
                _ => (null, null, null)
            };
            return build == null ? null : new Document { Bytes = build(title, view, sections), Extension = extension, MimeType = mimeType };
        }

        static List<(string Text, int Size)> Lines(string title, string view, List<Section> sections)
        {
            var lines = new List<(string, int)> { (title, 18), (view, 10), ("", 10) };
            foreach (var s in sections)
            {
                lines.Add((s.Title, 14));
                lines.Add((s.Figure, 11));
                lines.AddRange(s.Rows.Select(r => ($"{r.Caption}: {r.Text}", 10)));
                lines.Add(("", 10));
            }
            return lines;
        }

        static byte[] Pdf(string title, string view, List<Section> sections)
        {
            var pages = Lines(title, view, sections).Chunk(34).ToList();
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                $"<< /Type /Pages /Kids [{string.Join(" ", pages.Select((_, i) => $"{4 + 2 * i} 0 R"))}] /Count {pages.Count} >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
            };
            foreach (var page in pages)
            {
                var content = new StringBuilder("BT\n");
                int y = 800;
                foreach (var (text, size) in page)
                {
                    content.Append($"/F1 {size} Tf 1 0 0 1 50 {y} Tm (");
                    content.Append(text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)"));
                    content.Append(") Tj\n");
                    y -= size + 10;
                }
                content.Append("ET");
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {objects.Count + 2} 0 R >>");
                objects.Add($"<< /Length {Encoding.Latin1.GetByteCount(content.ToString())} >>\nstream\n{content}\nendstream");
            }

            var pdf = new MemoryStream();
            void Write(string text) => pdf.Write(Encoding.Latin1.GetBytes(text));
            var offsets = new List<long>();
            Write("%PDF-1.4\n");
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Position);
                Write($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            long xref = pdf.Position;
            Write($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
            {
                Write($"{offset:D10} 00000 n \n");
            }
            Write($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return pdf.ToArray();
        }

        const string Xml = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>";
        const string RelNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        const string DrawingNs = "http://schemas.openxmlformats.org/drawingml/2006/main";
        const string PresentationNs = "http://schemas.openxmlformats.org/presentationml/2006/main";

        static string X(string text) => WebUtility.HtmlEncode(text ?? "");

        static string ContentTypes(params (string Part, string Type)[] overrides) =>
            Xml + "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
            "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
            string.Concat(overrides.Select(o => $"<Override PartName=\"/{o.Part}\" ContentType=\"application/vnd.openxmlformats-officedocument.{o.Type}\"/>")) + "</Types>";

        static string Relationships(params (string Type, string Target)[] targets) =>
            Xml + "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
            string.Concat(targets.Select((t, i) => $"<Relationship Id=\"rId{i + 1}\" Type=\"{RelNs}/{t.Type}\" Target=\"{t.Target}\"/>")) + "</Relationships>";

        static byte[] Zip(IEnumerable<(string Name, string Text)> parts)
        {
            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var (name, text) in parts)
                {
                    using var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false));
                    writer.Write(text);
                }
            }
            return stream.ToArray();
        }

        static byte[] Docx(string title, string view, List<Section> sections)
        {
            var paragraphs = Lines(title, view, sections).Select(l =>
                $"<w:p><w:r><w:rPr>{(l.Size > 11 ? "<w:b/>" : "")}<w:sz w:val=\"{l.Size * 2}\"/></w:rPr><w:t xml:space=\"preserve\">{X(l.Text)}</w:t></w:r></w:p>");
            return Zip(new[]
            {
                ("[Content_Types].xml", ContentTypes(("word/document.xml", "wordprocessingml.document.main+xml"))),
                ("_rels/.rels", Relationships(("officeDocument", "word/document.xml"))),
                ("word/document.xml", Xml + "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>" + string.Concat(paragraphs) + "</w:body></w:document>")
            });
        }

        static byte[] Xlsx(string title, string view, List<Section> sections)
        {
            var rows = new List<string>();
            string Text(string cell, string text) => $"<c r=\"{cell}\" t=\"inlineStr\"><is><t>{X(text)}</t></is></c>";
            void Row(params string[] cells) => rows.Add($"<row r=\"{rows.Count + 1}\">{string.Concat(cells)}</row>");

            Row(Text("A1", title));
            Row(Text("A2", view));
            foreach (var s in sections)
            {
                Row();
                Row(Text($"A{rows.Count + 1}", s.Title), Text($"B{rows.Count + 1}", s.Figure));
                foreach (var r in s.Rows)
                {
                    Row(Text($"A{rows.Count + 1}", r.Caption), $"<c r=\"B{rows.Count + 1}\"><v>{r.Value.ToString(CultureInfo.InvariantCulture)}</v></c>");
                }
            }

            return Zip(new[]
            {
                ("[Content_Types].xml", ContentTypes(("xl/workbook.xml", "spreadsheetml.sheet.main+xml"), ("xl/worksheets/sheet1.xml", "spreadsheetml.worksheet+xml"))),
                ("_rels/.rels", Relationships(("officeDocument", "xl/workbook.xml"))),
                ("xl/workbook.xml", Xml + $"<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"{RelNs}\"><sheets><sheet name=\"Export\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>"),
                ("xl/_rels/workbook.xml.rels", Relationships(("worksheet", "worksheets/sheet1.xml"))),
                ("xl/worksheets/sheet1.xml", Xml + "<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\"><sheetData>" + string.Concat(rows) + "</sheetData></worksheet>")
            });
        }

        /// <summary>
        /// One slide with the title and view, then one slide per report.
        /// </summary>
        static byte[] Pptx(string title, string view, List<Section> sections)
        {
            const string ns = $"xmlns:a=\"{DrawingNs}\" xmlns:r=\"{RelNs}\" xmlns:p=\"{PresentationNs}\"";
            const string group = "<p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/>";
            var slides = new List<List<(string Text, int Size)>> { new List<(string, int)> { (title, 32), (view, 16) } };
            slides.AddRange(sections.Select(s => new[] { (s.Title, 28), (s.Figure, 18) }.Concat(s.Rows.Select(r => ($"{r.Caption}: {r.Text}", 14))).ToList()));

            string Slide(List<(string Text, int Size)> lines) =>
                Xml + $"<p:sld {ns}><p:cSld><p:spTree>{group}<p:sp><p:nvSpPr><p:cNvPr id=\"2\" name=\"Text\"/><p:cNvSpPr txBox=\"1\"/><p:nvPr/></p:nvSpPr>" +
                "<p:spPr><a:xfrm><a:off x=\"457200\" y=\"457200\"/><a:ext cx=\"8229600\" cy=\"5943600\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></p:spPr>" +
                "<p:txBody><a:bodyPr/><a:lstStyle/>" + string.Concat(lines.Select(l => $"<a:p><a:r><a:rPr lang=\"en-US\" sz=\"{l.Size * 100}\"/><a:t>{X(l.Text)}</a:t></a:r></a:p>")) +
                "</p:txBody></p:sp></p:spTree></p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sld>";

            string Repeat(string text) => string.Concat(Enumerable.Repeat(text, 3));
            var colors = new[] { ("dk1", "000000"), ("lt1", "FFFFFF"), ("dk2", "1F497D"), ("lt2", "EEECE1"), ("accent1", "4F81BD"), ("accent2", "C0504D"), ("accent3", "9BBB59"),
                ("accent4", "8064A2"), ("accent5", "4BACC6"), ("accent6", "F79646"), ("hlink", "0000FF"), ("folHlink", "800080") };
            const string fill = "<a:solidFill><a:schemeClr val=\"phClr\"/></a:solidFill>";
            var font = "<a:latin typeface=\"Arial\"/><a:ea typeface=\"\"/><a:cs typeface=\"\"/>";
            var theme = Xml + $"<a:theme xmlns:a=\"{DrawingNs}\" name=\"Sample\"><a:themeElements><a:clrScheme name=\"Sample\">" +
                string.Concat(colors.Select(c => $"<a:{c.Item1}><a:srgbClr val=\"{c.Item2}\"/></a:{c.Item1}>")) + "</a:clrScheme>" +
                $"<a:fontScheme name=\"Sample\"><a:majorFont>{font}</a:majorFont><a:minorFont>{font}</a:minorFont></a:fontScheme>" +
                $"<a:fmtScheme name=\"Sample\"><a:fillStyleLst>{Repeat(fill)}</a:fillStyleLst><a:lnStyleLst>{Repeat($"<a:ln w=\"9525\">{fill}</a:ln>")}</a:lnStyleLst>" +
                $"<a:effectStyleLst>{Repeat("<a:effectStyle><a:effectLst/></a:effectStyle>")}</a:effectStyleLst><a:bgFillStyleLst>{Repeat(fill)}</a:bgFillStyleLst></a:fmtScheme>" +
                "</a:themeElements></a:theme>";
            const string colorMap = "<p:clrMap bg1=\"lt1\" tx1=\"dk1\" bg2=\"lt2\" tx2=\"dk2\" accent1=\"accent1\" accent2=\"accent2\" accent3=\"accent3\" accent4=\"accent4\" accent5=\"accent5\" accent6=\"accent6\" hlink=\"hlink\" folHlink=\"folHlink\"/>";

            var parts = new List<(string, string)>
            {
                ("[Content_Types].xml", ContentTypes(new[]
                {
                    ("ppt/presentation.xml", "presentationml.presentation.main+xml"), ("ppt/slideMasters/slideMaster1.xml", "presentationml.slideMaster+xml"),
                    ("ppt/slideLayouts/slideLayout1.xml", "presentationml.slideLayout+xml"), ("ppt/theme/theme1.xml", "theme+xml")
                }.Concat(slides.Select((_, i) => ($"ppt/slides/slide{i + 1}.xml", "presentationml.slide+xml"))).ToArray())),
                ("_rels/.rels", Relationships(("officeDocument", "ppt/presentation.xml"))),
                ("ppt/presentation.xml", Xml + $"<p:presentation {ns}><p:sldMasterIdLst><p:sldMasterId id=\"2147483648\" r:id=\"rId1\"/></p:sldMasterIdLst><p:sldIdLst>" +
                    string.Concat(slides.Select((_, i) => $"<p:sldId id=\"{256 + i}\" r:id=\"rId{i + 3}\"/>")) +
                    "</p:sldIdLst><p:sldSz cx=\"9144000\" cy=\"6858000\"/><p:notesSz cx=\"6858000\" cy=\"9144000\"/></p:presentation>"),
                ("ppt/_rels/presentation.xml.rels", Relationships(new[] { ("slideMaster", "slideMasters/slideMaster1.xml"), ("theme", "theme/theme1.xml") }
                    .Concat(slides.Select((_, i) => ("slide", $"slides/slide{i + 1}.xml"))).ToArray())),
                ("ppt/slideMasters/slideMaster1.xml", Xml + $"<p:sldMaster {ns}><p:cSld><p:spTree>{group}</p:spTree></p:cSld>{colorMap}" +
                    "<p:sldLayoutIdLst><p:sldLayoutId id=\"2147483649\" r:id=\"rId1\"/></p:sldLayoutIdLst></p:sldMaster>"),
                ("ppt/slideMasters/_rels/slideMaster1.xml.rels", Relationships(("slideLayout", "../slideLayouts/slideLayout1.xml"), ("theme", "../theme/theme1.xml"))),
                ("ppt/slideLayouts/slideLayout1.xml", Xml + $"<p:sldLayout {ns}><p:cSld><p:spTree>{group}</p:spTree></p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sldLayout>"),
                ("ppt/slideLayouts/_rels/slideLayout1.xml.rels", Relationships(("slideMaster", "../slideMasters/slideMaster1.xml"))),
                ("ppt/theme/theme1.xml", theme)
            };
            for (int i = 0; i < slides.Count; i++)
            {
                parts.Add(($"ppt/slides/slide{i + 1}.xml", Slide(slides[i])));
                parts.Add(($"ppt/slides/_rels/slide{i + 1}.xml.rels", Relationships(("slideLayout", "../slideLayouts/slideLayout1.xml"))));
            }
            return Zip(parts);
        }
    }
}
