// Stand-in for the Dravinor backend: writes the small plain-text PDFs it serves (EULA placeholder, quiz reports).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Dravinor.StandIn.Server
{
    public static class Pdf
    {
        private const int LinesPerPage = 50;

        /// <summary>A valid PDF 1.4 of A4 pages: the title in bold, then one line of Helvetica per string (ASCII; others become '?').</summary>
        public static byte[] Make(string title, params string[] lines)
        {
            var pages = new List<List<string>>();
            var all = lines.ToList();
            for (int i = 0; i == 0 || i < all.Count; i += LinesPerPage) pages.Add(all.Skip(i).Take(LinesPerPage).ToList());

            // Objects: 1 catalog, 2 pages, 3 font, 4 bold font, then a page and its content per page.
            var objects = new List<string> { null, null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>", "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold >>" };
            var kids = new List<string>();
            for (int p = 0; p < pages.Count; p++)
            {
                var text = new StringBuilder("BT\n");
                int y = 790;
                if (p == 0) { text.Append($"/F2 16 Tf 50 {y} Td ({Escape(title)}) Tj\n"); y -= 28; }
                text.Append($"ET\nBT\n/F1 11 Tf 50 {y} Td 14 TL\n");
                foreach (var line in pages[p]) text.Append($"({Escape(line)}) Tj T*\n");
                text.Append("ET");
                int pageObj = objects.Count + 1;
                kids.Add($"{pageObj} 0 R");
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R /F2 4 0 R >> >> /Contents {pageObj + 1} 0 R >>");
                objects.Add($"<< /Length {text.Length} >>\nstream\n{text}\nendstream");
            }
            objects[0] = "<< /Type /Catalog /Pages 2 0 R >>";
            objects[1] = $"<< /Type /Pages /Kids [{string.Join(" ", kids)}] /Count {pages.Count} >>";

            var output = new MemoryStream();
            var offsets = new List<long>();
            void Put(string s) { var b = Encoding.ASCII.GetBytes(s); output.Write(b, 0, b.Length); }
            Put("%PDF-1.4\n");
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(output.Position);
                Put($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            long xref = output.Position;
            Put($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (var o in offsets) Put($"{o:D10} 00000 n \n");
            Put($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return output.ToArray();
        }

        private static string Escape(string s)
        {
            var b = new StringBuilder();
            foreach (var ch in s ?? "")
            {
                if (ch == '\\' || ch == '(' || ch == ')') b.Append('\\').Append(ch);
                else b.Append(ch >= 32 && ch < 127 ? ch : '?');
            }
            return b.ToString();
        }
    }
}
