// Stand-in: a small working replacement of Novacode's DocX library, which no registry serves. It holds
// only the members that src/ calls and writes a real .docx with DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Novacode {
    /// <summary>
    /// Alignment has only center in this stub, whereas DocX's Alignment also offers left, right and
    /// both.
    /// </summary>
    public enum Alignment { center }

    public class DocX : IDisposable {
        private WordprocessingDocument package_;
        private W.Body body_;

        public static DocX Create(string path) {
            DocX doc = new DocX();
            doc.package_ = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document);
            doc.body_ = new W.Body();
            doc.package_.AddMainDocumentPart().Document = new W.Document(doc.body_);
            return doc;
        }

        public Table AddTable(int rows, int columns) {
            return new Table(rows, columns);
        }

        public void InsertTable(Table table) {
            body_.Append(table.Element);
        }

        /// <summary>
        /// Ends the current section with a break to the next page.
        /// </summary>
        public void InsertSection() {
            W.SectionProperties section = new W.SectionProperties(new W.SectionType { Val = W.SectionMarkValues.NextPage });
            body_.Append(new W.Paragraph(new W.ParagraphProperties(section)));
        }

        /// <summary>
        /// Embeds an EMF file; its picture is drawn at the frame size that the EMF header gives.
        /// </summary>
        public Image AddImage(string path) {
            MainDocumentPart main = package_.MainDocumentPart;
            // This stub stores every file as an EMF part and takes its size from the EMF header,
            // whatever the file really holds; DocX accepts other picture formats too and takes
            // their type from the file.
            ImagePart part = main.AddImagePart(ImagePartType.Emf);
            byte[] data = File.ReadAllBytes(path);
            using (MemoryStream s = new MemoryStream(data)) {
                part.FeedData(s);
            }
            // The header's frame (left, top, right, bottom) is in 0.01 mm; 1 mm is 36000 EMU.
            long width = Math.Abs((long)BitConverter.ToInt32(data, 32) - BitConverter.ToInt32(data, 24)) * 360;
            long height = Math.Abs((long)BitConverter.ToInt32(data, 36) - BitConverter.ToInt32(data, 28)) * 360;
            return new Image(main.GetIdOfPart(part), main.ImageParts.Count(), Path.GetFileName(path), width, height);
        }

        public Paragraph InsertParagraph() {
            Paragraph p = new Paragraph(new W.Paragraph());
            body_.Append(p.Element);
            return p;
        }

        public void Save() {
            package_.MainDocumentPart.Document.Save();
        }

        public void Dispose() {
            package_.Dispose();
        }
    }

    public class Table {
        private Alignment alignment_;
        private W.TableProperties properties_;

        internal W.Table Element { get; private set; }

        public List<Row> Rows { get; private set; }

        public Alignment Alignment {
            get { return alignment_; }
            set {
                alignment_ = value;
                properties_.TableJustification = new W.TableJustification { Val = new W.TableRowAlignmentValues(value.ToString()) };
            }
        }

        internal Table(int rows, int columns) {
            properties_ = new W.TableProperties(new W.TableBorders(
                new W.TopBorder { Val = W.BorderValues.Single, Size = 4 },
                new W.LeftBorder { Val = W.BorderValues.Single, Size = 4 },
                new W.BottomBorder { Val = W.BorderValues.Single, Size = 4 },
                new W.RightBorder { Val = W.BorderValues.Single, Size = 4 },
                new W.InsideHorizontalBorder { Val = W.BorderValues.Single, Size = 4 },
                new W.InsideVerticalBorder { Val = W.BorderValues.Single, Size = 4 }));
            W.TableGrid grid = new W.TableGrid();
            for (int j = 0; j < columns; j++) {
                grid.Append(new W.GridColumn { Width = "1200" });
            }
            Element = new W.Table(properties_, grid);
            Rows = new List<Row>();
            for (int i = 0; i < rows; i++) {
                Row row = new Row(columns);
                Element.Append(row.Element);
                Rows.Add(row);
            }
        }
    }

    public class Row {
        internal W.TableRow Element { get; private set; }

        public List<Cell> Cells { get; private set; }

        internal Row(int columns) {
            Element = new W.TableRow();
            Cells = new List<Cell>();
            for (int j = 0; j < columns; j++) {
                Cell cell = new Cell();
                Element.Append(cell.Element);
                Cells.Add(cell);
            }
        }
    }

    public class Cell {
        internal W.TableCell Element { get; private set; }

        public List<Paragraph> Paragraphs { get; private set; }

        internal Cell() {
            Paragraph p = new Paragraph(new W.Paragraph());
            Element = new W.TableCell(p.Element);
            Paragraphs = new List<Paragraph> { p };
        }
    }

    public class Paragraph {
        internal W.Paragraph Element { get; private set; }

        internal Paragraph(W.Paragraph element) {
            Element = element;
        }

        public void Append(string text) {
            Element.Append(new W.Run(new W.Text(text) { Space = SpaceProcessingModeValues.Preserve }));
        }

        /// <summary>
        /// Inserts the picture as a run at the given position among the paragraph's runs.
        /// </summary>
        public void InsertPicture(Picture picture, int index) {
            Element.InsertAt(new W.Run(picture.Element), index);
        }
    }

    public class Image {
        private const string DrawingXml = "<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\">"
            + "<wp:inline xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\"><wp:extent cx=\"{3}\" cy=\"{4}\"/>"
            + "<wp:docPr id=\"{1}\" name=\"{2}\"/><a:graphic xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\">"
            + "<a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\"><pic:pic xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">"
            + "<pic:nvPicPr><pic:cNvPr id=\"{1}\" name=\"{2}\"/><pic:cNvPicPr/></pic:nvPicPr><pic:blipFill>"
            + "<a:blip r:embed=\"{0}\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>"
            + "<pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"{3}\" cy=\"{4}\"/></a:xfrm><a:prstGeom prst=\"rect\"/></pic:spPr>"
            + "</pic:pic></a:graphicData></a:graphic></wp:inline></w:drawing>";

        private string xml_;

        internal Image(string relationshipId, int id, string name, long width, long height) {
            xml_ = string.Format(DrawingXml, relationshipId, id, name, width, height);
        }

        public Picture CreatePicture() {
            return new Picture(new W.Drawing(xml_));
        }
    }

    public class Picture {
        internal W.Drawing Element { get; private set; }

        internal Picture(W.Drawing element) {
            Element = element;
        }
    }
}
