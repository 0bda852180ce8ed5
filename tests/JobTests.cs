/*
 * Exercises the GLM tool end to end without showing its window. Each test gets its own temporary
 * folder and points the application-data folder into it. It then calls frmMain's private handlers
 * and fields by reflection, in the order a user would: Shown, import, Run, Output and finally
 * closing. MakeWorkbook gives a workbook of known shape (72 data rows over 4 years), so the tests
 * can check exact line, row and column counts in the TSV, in the CSVs that R writes, in the Word
 * report and in the CPUE workbook. Tests that need R call Start first, while import-only tests
 * construct the form directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace CpusStandardizationByGLM.Tests {
    /// <summary>
    /// Drives frmMain's handlers as its buttons do, on a workbook made here, with the stand-in R
    /// install stubs/R/bin/x64/ saved in config.json under a temporary user folder.
    /// </summary>
    public class JobTests : IDisposable {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a unique folder. The
        /// trailing separator is required because the tests and frmMain's fields join file names to
        /// it by plain concatenation.
        /// </summary>
        private readonly string dir_ = Path.Combine(Path.GetTempPath(), "cpue-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        private frmMain form_;

        public JobTests() {
            Directory.CreateDirectory(dir_);
            // On Linux, .NET resolves SpecialFolder.ApplicationData from XDG_CONFIG_HOME. AppEnv2
            // therefore creates the application's config folder inside dir_ instead of the real
            // user folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir_ + "config");
        }

        /// <summary>
        /// The FormClosing handler runs first so that the R child process started by Start ends
        /// before the folder it writes into is deleted. The recursive delete removes every file
        /// that a test left behind.
        /// </summary>
        public void Dispose() {
            if (form_ != null) {
                Call("frmMain_FormClosing", null, null);
                form_.Dispose();
            }
            Directory.Delete(dir_, true);
        }

        private static string RBinPath() {
            string d = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up one folder at a time from the test binaries until it reaches the folder
            // that holds stubs. The returned path ends with a separator, matching what the form
            // shows in txtRPath.
            while (!Directory.Exists(Path.Combine(d, "stubs"))) {
                d = Path.GetDirectoryName(d.TrimEnd(Path.DirectorySeparatorChar));
            }
            return Path.Combine(d, "stubs", "R", "bin", "x64") + Path.DirectorySeparatorChar;
        }

        private object Call(string name, params object[] args) {
            // Handlers receive a null sender, as the tests pass it. Any exception that the handler
            // throws surfaces wrapped in a TargetInvocationException.
            return typeof(frmMain).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form_, args);
        }

        private T Field<T>(string name) {
            return (T)typeof(frmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form_);
        }

        private void SetField(string name, object value) {
            typeof(frmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form_, value);
        }

        private string Message => Field<Label>("lblMsg").Text;

        /// <summary>Saves the R path, then starts the form as Program does and shows it.</summary>
        private void Start() {
            // The config is saved before frmMain exists, so the Shown handler can read the R path
            // from config.json and start the engine.
            Env env = new Env();
            env.RBinPath = RBinPath();
            env.SaveConfig();
            form_ = new frmMain();
            Call("frmMain_Shown", null, EventArgs.Empty);
        }

        /// <summary>A workbook of 4 years, 3 months and 2 areas, then a blank row and a row after it.</summary>
        private string MakeWorkbook() {
            string path = dir_ + "catch.xlsx";
            using (XLWorkbook book = new XLWorkbook()) {
                IXLWorksheet sheet = book.AddWorksheet("data");
                // Row 1 holds the header, and data starts at row 2.
                sheet.Cell(1, 1).InsertData(new[] { new object[] { "Year", "Month", "Area", "CPUE" } });
                // The fixed seed makes every run produce the same CPUE values.
                Random random = new Random(7);
                int row = 2;
                for (int year = 2001; year <= 2004; year++) {
                    for (int month = 1; month <= 3; month++) {
                        foreach (string area in new[] { "North", "South" }) {
                            for (int k = 0; k < 3; k++) {
                                // CPUE rises with the year, North gives twice South's value, and
                                // each later month adds 20%, all scaled by a random factor between
                                // 0.5 and 1.5. For example, 2001, month 1, North gives 11 * 2 *
                                // 1.2 = 26.4 times that factor.
                                double cpue = (year - 1990) * (area == "North" ? 2.0 : 1.0) * (1 + 0.2 * month) * (0.5 + random.NextDouble());
                                sheet.Cell(row++, 1).InsertData(new[] { new object[] { year, month, area, cpue } });
                            }
                        }
                    }
                }
                // The loops fill rows 2 to 73, which is 4 * 3 * 2 * 3 = 72 rows, and leave row at
                // 74. Row 74 stays blank and row 75 gets a lone value, which the import must not
                // read.
                sheet.Cell(row + 1, 1).Value = 1999;
                book.SaveAs(path);
            }
            return path;
        }

        /// <summary>As btnImport_Click does after the file dialog.</summary>
        private void Import(string path) {
            // Sets the same fields that btnImport_Click fills from its file dialog, so
            // convertToTsv writes next to the workbook.
            SetField("originalFile_", path);
            SetField("inputPath_", DotEsl.Core.IO.Path.AppendRootMark(Path.GetDirectoryName(path)));
            Call("convertToTsv", path);
        }

        [Fact]
        public void StartFindsRFromSavedConfigAndStartsTheEngine() {
            Start();

            Assert.Equal("CPUE standardization by GLM 64bit", form_.Text);
            Assert.Equal("R software is found.", Message);
            // RBinPath() ends with a separator, so this also checks that the saved path is shown
            // unchanged.
            Assert.Equal(RBinPath(), Field<TextBox>("txtRPath").Text);
            Assert.NotNull(Field<RDotNet.REngine>("rEngine_"));
        }

        [Fact]
        public void RExistsRefusesAWrongBitnessFolderOrAFolderWithoutRdll() {
            Env env = new Env();
            // dir_ holds no R.dll, so RExists fails.
            env.RBinPath = dir_;
            Assert.False(env.RExists());

            Directory.CreateDirectory(dir_ + "i386");
            // An empty R.dll under i386 is still refused. After the check fails, RBinPath reads
            // back as an empty string.
            File.WriteAllText(dir_ + "i386/R.dll", "");
            env.RBinPath = dir_ + "i386/";
            Assert.False(env.RExists());
            Assert.Equal("", env.RBinPath);
        }

        [Fact]
        public void AppendRootMarkAddsOneSeparatorOnly() {
            Assert.Equal("/data/", DotEsl.Core.IO.Path.AppendRootMark("/data"));
            Assert.Equal("/data/", DotEsl.Core.IO.Path.AppendRootMark("/data/"));
        }

        [Fact]
        public void ImportWritesTheFirstSheetAsTabSeparatedTextUpToTheFirstBlankRow() {
            // No Start call is made here, so import runs without an R engine.
            form_ = new frmMain();
            Import(MakeWorkbook());

            byte[] bytes = File.ReadAllBytes(dir_ + "GOT LOT.txt");
            string[] lines = File.ReadAllLines(dir_ + "GOT LOT.txt");
            // The first byte is 'Y' rather than a byte-order mark, so the text is written without
            // a BOM.
            Assert.Equal((byte)'Y', bytes[0]);
            Assert.Equal("Year\tMonth\tArea\tCPUE", lines[0]);
            // One header line plus the 72 data rows. The value in row 75, after the blank row, is
            // absent.
            Assert.Equal(1 + 4 * 3 * 2 * 3, lines.Length);
            Assert.StartsWith("2001\t1\tNorth\t", lines[1]);
            Assert.True(Field<Button>("btnRun").Enabled);
        }

        [Fact]
        public void ImportOfAFileThatIsNoWorkbookSaysConvertError() {
            form_ = new frmMain();
            File.WriteAllText(dir_ + "bad.xlsx", "not a workbook");
            Import(dir_ + "bad.xlsx");

            Assert.Equal("convert error", Message);
            Assert.False(Field<Button>("btnRun").Enabled);
        }

        [Fact]
        public void RunGlmWritesTheTablesAndPlots() {
            Start();
            Import(MakeWorkbook());
            Call("btnRun_Click", null, EventArgs.Empty);

            Assert.Equal("GLM finished. please push 'create output'", Message);
            Assert.True(Field<Button>("btnOutput").Enabled);
            // The ANOVA CSV is quoted R output. With 4 years, the Year row has 3 degrees of
            // freedom, and row 5 holds r2 as a value between 0 and 1.
            string[] anova = File.ReadAllLines(dir_ + "ANOVA and r2 GOT LOT.csv");
            Assert.Equal("\"\",\"Df\",\"Deviance\",\"Resid. Df\",\"Resid. Dev\",\"F\",\"Pr(>F)\"", anova[0]);
            Assert.StartsWith("\"Year\",3,", anova[2]);
            Assert.StartsWith("\"r2\",0.", anova[5]);
            string[] cpue = File.ReadAllLines(dir_ + "Standardized CPUE0.1mean(CPUE) GOT LOT.csv");
            // One header line plus one line for each of the 4 years.
            Assert.Equal(5, cpue.Length);
            string[] first = cpue[1].Split(',');
            Assert.Equal("2001", first[0]);
            // The estimate in column 2 must lie strictly between the values in columns 3 and 4.
            Assert.True(double.Parse(first[3]) < double.Parse(first[2]) && double.Parse(first[2]) < double.Parse(first[4]));
            foreach (string plot in new[] { "plot.emf", "hist.emf", "qqplot.emf" }) {
                // An EMF header carries the signature " EMF" at byte offset 40, so this checks
                // that each plot is a real EMF file.
                Assert.Equal(" EMF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(dir_ + plot), 40, 4));
            }
        }

        [Fact]
        public void RunGlmWhenRFailsSaysGlmProcessError() {
            Start();
            Import(MakeWorkbook());
            // Removing the TSV that R reads makes the GLM step fail inside R.
            File.Delete(dir_ + "GOT LOT.txt");
            Call("btnRun_Click", null, EventArgs.Empty);

            Assert.StartsWith("GLM process error", Message);
            Assert.False(Field<Button>("btnOutput").Enabled);
        }

        [Fact]
        public void CreateOutputWritesTheReportAndTheCpueWorkbook() {
            Start();
            Import(MakeWorkbook());
            Call("btnRun_Click", null, EventArgs.Empty);
            Call("btnOutput_Click", null, EventArgs.Empty);

            Assert.Equal("OUTPUT is finished", Message);
            Assert.False(Field<Button>("btnOutput").Enabled);
            using (WordprocessingDocument doc = WordprocessingDocument.Open(dir_ + "catch_OUTPUT.docx", false)) {
                W.Body body = doc.MainDocumentPart.Document.Body;
                W.TableRow[] rows = body.Elements<W.Table>().Single().Elements<W.TableRow>().ToArray();
                // The Word table has 5 rows of 7 cells, the same 7 columns as the ANOVA CSV
                // header. It ends at the Area row, so the r2 row is not in the table.
                Assert.Equal(5, rows.Length);
                Assert.All(rows, r => Assert.Equal(7, r.Elements<W.TableCell>().Count()));
                Assert.Equal("Pr(>F)", rows[0].Elements<W.TableCell>().Last().InnerText);
                Assert.Equal("Area", rows[4].Elements<W.TableCell>().First().InnerText);
                // Each of the three plots appears as one image part and one drawing.
                Assert.Equal(3, doc.MainDocumentPart.ImageParts.Count());
                Assert.Equal(3, body.Descendants<W.Drawing>().Count());
                Assert.Equal(3, body.Descendants<W.SectionProperties>().Count());
            }
            using (XLWorkbook book = new XLWorkbook(dir_ + "catch_OBS+EST CPUE with 95%CI.xlsx")) {
                IXLWorksheet sheet = book.Worksheets.First();
                Assert.Equal("Standardized CPUE", sheet.Cell(1, 3).GetString());
                Assert.Equal(2001, sheet.Cell(2, 1).GetValue<int>());
                Assert.True(sheet.Cell(5, 3).Value.IsNumber);
                Assert.Equal(2004, sheet.Cell(5, 1).GetValue<int>());
            }
            // After the report is written, the intermediate CSVs and EMF plots are gone from the
            // folder.
            foreach (string file in new[] { "ANOVA and r2 GOT LOT.csv", "Standardized CPUE0.1mean(CPUE) GOT LOT.csv", "plot.emf", "hist.emf", "qqplot.emf" }) {
                Assert.False(File.Exists(dir_ + file), file);
            }
        }

        [Fact]
        public void CreateOutputUnderACommaDecimalCultureKeepsTheCpueValues() {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            // Under de-DE the decimal separator is a comma, while R writes its CSV with a point.
            // The test checks that the workbook value equals the CSV text parsed invariantly.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try {
                Start();
                Import(MakeWorkbook());
                Call("btnRun_Click", null, EventArgs.Empty);
                string[] first = File.ReadAllLines(dir_ + "Standardized CPUE0.1mean(CPUE) GOT LOT.csv")[1].Split(',');
                Call("btnOutput_Click", null, EventArgs.Empty);

                using (XLWorkbook book = new XLWorkbook(dir_ + "catch_OBS+EST CPUE with 95%CI.xlsx")) {
                    Assert.Equal(double.Parse(first[2], System.Globalization.CultureInfo.InvariantCulture), book.Worksheets.First().Cell(2, 3).GetValue<double>());
                }
            } finally {
                // The culture is restored in finally so that a failure here cannot change the
                // culture for later tests.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ClosingTheWindowEndsTheRProcess() {
            Start();
            // Counts the processes named R before closing, so the check holds even if other R
            // processes are running.
            int running = Process.GetProcessesByName("R").Length;
            Call("frmMain_FormClosing", null, null);

            Assert.Equal(running - 1, Process.GetProcessesByName("R").Length);
        }
    }
}
