/*
 * Writes tiny sample documents for tests: a one-page PDF through PdfPig's builder and a one-sheet
 * xlsx put together by hand as an Open XML zip package. Each helper writes to the given path and
 * returns it unchanged, so a call can sit inline where a file path is expected.
 */
using System.IO;
using System.IO.Compression;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace EverDoc.Tests
{
    /// <summary>Small documents of each kind, made for a test.</summary>
    internal static class TestFiles
    {
        /// <summary>
        /// Places the text in 12-point Helvetica at x 25, y 700 on an A4 page; PDF coordinates run
        /// up from the bottom edge, so this is near the top. WriteAllBytes replaces any file
        /// already at the path.
        /// </summary>
        public static string Pdf(string path, string text)
        {
            var builder = new PdfDocumentBuilder();
            var page = builder.AddPage(PageSize.A4);
            page.AddText(text, 12, new PdfPoint(25, 700), builder.AddStandard14Font(Standard14Font.Helvetica));
            File.WriteAllBytes(path, builder.Build());
            return path;
        }

        /// <summary>A workbook of one sheet whose cell A1 holds the text.</summary>
        public static string Xlsx(string path, string text)
        {
            const string rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
            const string main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
            // Create mode makes a new file, so the path must not exist yet.
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // Each part gets an XML declaration; the writer is disposed before the next entry,
                // because an archive in Create mode lets only one entry be open for writing.
                void Add(string name, string xml)
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                        writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + xml);
                }

                Add("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                    "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
                    "<Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                    "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>" +
                    "<Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>");
                Add("_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    $"<Relationship Id=\"rId1\" Type=\"{rel}/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                Add("xl/workbook.xml", $"<workbook xmlns=\"{main}\" xmlns:r=\"{rel}\"><sheets><sheet name=\"Sheet1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>");
                Add("xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    $"<Relationship Id=\"rId1\" Type=\"{rel}/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>");
                // An inline string keeps the text in the cell itself, so no shared-strings part or
                // its relationship is needed.
                Add("xl/worksheets/sheet1.xml", $"<worksheet xmlns=\"{main}\"><sheetData><row r=\"1\"><c r=\"A1\" t=\"inlineStr\"><is><t>{text}</t></is></c></row></sheetData></worksheet>");
            }
            return path;
        }
    }
}
