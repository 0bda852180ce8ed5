/*
 * Drives a three-step workflow in which each button enables the next. Import turns the first sheet
 * of an .xlsx into the tab-separated "GOT LOT.txt" in the workbook's folder. Run evaluates the
 * embedded R script against that folder and expects two CSV files. Output builds a .docx from the
 * first CSV and three EMF plots, and an .xlsx from the second CSV, then deletes those
 * intermediates. When the form is shown, R is located through the saved config, PATH, the registry
 * or a Program Files scan, and one REngine is kept in rEngine_ until the form closes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using DotEsl.Core.IO;

using RDotNet;

namespace CpusStandardizationByGLM {
    public partial class frmMain : Form {
        #region private variables

        /// <summary>
        /// Holds the R folder and its config file. It is read and updated by initializeR, the three
        /// check methods and btnRPath_Click.
        /// </summary>
        private Env env_;
        /// <summary>
        /// Folder of the imported workbook, passed through AppendRootMark. Every intermediate and
        /// output file name is appended directly to it.
        /// </summary>
        private string inputPath_;
        /// <summary>
        /// Set only after a successful conversion. btnRun_Click checks that the file exists, and
        /// the output methods read it and then delete it.
        /// </summary>
        private string outCsv1_;
        private string outCsv2_;
        private string originalFile_;

        /// <summary>
        /// Null until R initializes, and stays null if initialization throws. It is disposed in
        /// frmMain_FormClosing.
        /// </summary>
        private REngine rEngine_;
        #endregion

        #region constructor

        public frmMain() {
            InitializeComponent();
            env_ = new Env();
        }
        #endregion

        #region private methods
        /// <summary>
        /// Does nothing if the dialog is cancelled. The form is disabled and DoEvents repaints the
        /// label before the blocking conversion starts.
        /// </summary>
        private void btnImport_Click(object sender, EventArgs e) {

            using (OpenFileDialog d = new OpenFileDialog()) {
                d.Filter = "Excel Workbook(*.xlsx)|*.xlsx";
                if (d.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    originalFile_ = d.FileName;
                    // This is set before conversion, so it already points at the new folder even
                    // if convertToTsv fails.
                    inputPath_ = DotEsl.Core.IO.Path.AppendRootMark(System.IO.Path.GetDirectoryName(d.FileName));
                    
                    this.Enabled = false;
                    lblMsg.Text = "convert xlsx file to tab separated file ...";
                    Application.DoEvents();

                    // read xlsx file convert GOT LOT.txt
                    convertToTsv(d.FileName);

                    this.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Reads the first worksheet from its first to its last used row and writes each row as
        /// trimmed cell values joined by tabs. Cells are read left to right and stop at the first
        /// empty one, so a gap cuts the row short. For example, cells 2001, 5.2, empty, 7 are
        /// written as "2001\t5.2".
        /// </summary>
        private void convertToTsv(string xlsxFile) {

            ClosedXML.Excel.XLWorkbook xls = null;
            try {
                xls = new ClosedXML.Excel.XLWorkbook(xlsxFile);
                ClosedXML.Excel.IXLWorksheet sheet = xls.Worksheets.First();

                ClosedXML.Excel.IXLRow firstRow = sheet.FirstRow();
                ClosedXML.Excel.IXLRow lastRow = sheet.LastRow();

                ClosedXML.Excel.IXLRows rows = sheet.Rows(firstRow.RowNumber(), lastRow.RowNumber());


                // The writer is closed at the end of this using block, before the workbook is
                // disposed below.
                using (AsciiFileWriter writer = new AsciiFileWriter(inputPath_ + "GOT LOT.txt")) {
                    foreach (ClosedXML.Excel.IXLRow r in rows) {
                        System.Collections.Generic.List<string> line = new System.Collections.Generic.List<string>();

                        ClosedXML.Excel.IXLCell firstCell = r.FirstCell();
                        ClosedXML.Excel.IXLCell lastCell = r.LastCell();
                        ClosedXML.Excel.IXLCells cells = r.Cells(firstCell.Address.ColumnNumber, lastCell.Address.ColumnNumber);

                        Boolean emptyRow = true;

                        foreach (ClosedXML.Excel.IXLCell c in cells) {
                            // R reads the file with a point as the decimal mark, whatever the locale.
                            string value = c.Value.ToString(System.Globalization.CultureInfo.InvariantCulture).Trim();
                            if (value.Equals("")) {
                                break;
                            }
                            line.Add(value);
                            emptyRow = false;
                        }

                        // Because the cell loop breaks on the first empty value, this is true
                        // exactly when a row's first cell is empty, and such a row ends the whole
                        // file.
                        if (emptyRow) {
                            break;
                        }

                        writer.StreamWriter.WriteLine(string.Join("\t", line.ToArray()));
                    }
                }

                xls.Dispose();
                outCsv1_ = inputPath_ + "ANOVA and r2 GOT LOT.csv";
                outCsv2_ = inputPath_ + "Standardized CPUE0.1mean(CPUE) GOT LOT.csv";

                // Output is disabled so that new data has to go through Run GLM again before any
                // output is built.
                btnRun.Enabled = true;
                btnOutput.Enabled = false;

                lblMsg.Text = "convert finished. please Run GLM.";
                Application.DoEvents();

            } catch (Exception e) {
                if (xls != null) {
                    xls.Dispose();
                }
                // The folder has already changed, so the last conversion's files no longer apply.
                btnRun.Enabled = false;
                btnOutput.Enabled = false;

                lblMsg.Text = "convert error";
                Application.DoEvents();

                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Tries the saved path first. If RExists rejects it, the code falls back to PATH, then the
        /// registry, then a drive search. Each fallback saves the config on success, and setREnv
        /// adds the folder to this process's PATH. Returns true only when the engine was created
        /// and initialized; otherwise rEngine_ is left null.
        /// </summary>
        private Boolean initializeR() {
            
            this.Enabled = false;

            Boolean retval = false;

            // 環境変数から取得
            if (!env_.RExists()) {
                // The else-if chain stops at the first source that yields a valid folder, so the
                // slower drive search runs only when both cheaper lookups fail.
                if (checkRWithEnv()) {
                    setREnv();
                } else if (checkRWithRegistry()) {  // レジストリRコアからインストールフォルダを探す
                    setREnv();
                } else if (checkRWithSearch()) {  // ドライブ内を検索
                    setREnv();
                }
            }

            if (env_.RExists()) {
                try {
                    // The R folder is handed to R.NET before the engine instance is obtained and
                    // initialized.
                    REngine.SetEnvironmentVariables(env_.RBinPath);
                    rEngine_ = REngine.GetInstance();
                    rEngine_.Initialize();
                    retval = true;
                    txtRPath.Text = env_.RBinPath;
                    lblMsg.Text = "R software is found.";
                } catch (Exception e) {
                    Console.WriteLine(e.Message);
                    rEngine_ = null;
                }
            } else {
                txtRPath.Text = "";
                lblMsg.Text = "R software is not found!!!";
            }

            this.Enabled = true;
            return retval;
        }

        /// <summary>
        /// Reads InstallPath under HKLM SOFTWARE\R-core\R and appends the bin folder that matches
        /// the process bitness. For example, "C:\Program Files\R\R-3.1.1" in a 64-bit process
        /// becomes "C:\Program Files\R\R-3.1.1\bin\x64\". Registry errors are only logged. Returns
        /// true after saving when RExists accepts the folder; otherwise RBinPath is reset to "".
        /// </summary>
        private Boolean checkRWithRegistry() {
            // Rの情報が格納されているレジストリキー
            try {
                lblMsg.Text = "search 'R' from registry keys...";
                Application.DoEvents();

                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\R-core\R")) {
                    if (key != null) {
                        // インストールパスをレジストリから取得する
                        string installPath = (string)key.GetValue("InstallPath");

                        env_.RBinPath = Environment.Is64BitProcess ? installPath + @"\bin\x64" : installPath + @"\bin\i386";
                        // RExists appends "R.dll" to this string directly, which is why the path
                        // goes through AppendRootMark first.
                        env_.RBinPath = DotEsl.Core.IO.Path.AppendRootMark(env_.RBinPath);
                    }
                }
            } catch (Exception e) {
                Console.WriteLine(e.Message);
            }


            Boolean ret = false;

            if (env_.RExists()) {
                env_.SaveConfig();
                ret = true;
            } else {
                env_.RBinPath = "";
            }
            
            return ret;
        }

        /// <summary>
        /// Takes the first PATH entry that contains "\R\", ignoring case, such as "C:\Program
        /// Files\R\R-3.1.1\bin\x64". Only that one entry is tried: if RExists rejects it, RBinPath
        /// is reset to "" and false is returned.
        /// </summary>
        private Boolean checkRWithEnv() {
            lblMsg.Text = "search 'R' from Environment Variables...";
            Application.DoEvents();

            // 環境変数から、R関連のパスを探す
            string env = Environment.GetEnvironmentVariable("PATH");

            // Matching the whole PATH string first skips the split when no entry could match.
            Regex rgx = new Regex(@"\\R\\", RegexOptions.IgnoreCase);
            if (rgx.IsMatch(env)) {
                string[] environments = env.Split(System.IO.Path.PathSeparator);
                foreach (string v in environments) {
                    Application.DoEvents();
                    if (rgx.IsMatch(v)) {
                        env_.RBinPath = v;
                        break;
                    }
                }
            }

            Boolean ret = false;
            if (env_.RExists()) {
                env_.SaveConfig();
                ret = true;
            } else {
                env_.RBinPath = "";
            }

            return ret;
        }

        /// <summary>
        /// Appends RBinPath to PATH for this process only. The append is skipped when PATH already
        /// contains the folder as a substring, so repeated calls do not grow PATH.
        /// </summary>
        private void setREnv () {
            string env = Environment.GetEnvironmentVariable("PATH");
            if (!env.Contains(env_.RBinPath)) {
                env += System.IO.Path.PathSeparator + env_.RBinPath;
                Environment.SetEnvironmentVariable("PATH", env, EnvironmentVariableTarget.Process);
            }
        }

        /// <summary>
        /// Visits ready fixed drives in the order GetDrives returns them, checking "Program Files"
        /// and then "Program Files (x86)" at each drive root. It stops at the first folder found
        /// and validates it with RExists like the other lookups.
        /// </summary>
        private Boolean checkRWithSearch() {
            lblMsg.Text = "search 'R' from Program Files...";
            Application.DoEvents();

            foreach (DriveInfo d in System.IO.DriveInfo.GetDrives()) {
                Application.DoEvents();
                if (d.IsReady && d.DriveType == DriveType.Fixed) {

                    string basePath = d.Name + "Program Files";
                    string rBinPath = searchRPath(basePath);
                    if (!rBinPath.Equals("")) {
                        env_.RBinPath = rBinPath;
                        break;
                    }

                    basePath = d.Name + "Program Files (x86)";
                    rBinPath = searchRPath(basePath);
                    if (!rBinPath.Equals("")) {
                        env_.RBinPath = rBinPath;
                        break;
                    }
                }
            }

            Boolean ret = false;
            if (env_.RExists()) {
                env_.SaveConfig();
                ret = true;
            } else {
                env_.RBinPath = "";
            }

            return ret;
        }

        /// <summary>
        /// Looks for folders named exactly "R" directly under basePath. Under each, it finds any
        /// nested folder named for the process architecture, then any R.dll beneath that folder.
        /// The first arch folder holding an R.dll decides the result, in the order GetDirectories
        /// returns them. The sort only orders R.dll files under that one folder, and the last one
        /// is taken. Returns an empty string when nothing is found.
        /// </summary>
        private string searchRPath(string basePath) {
            string arc = Environment.Is64BitProcess ? "x64" : "i386";

            String retval = string.Empty;
            Boolean bFind = false;
            if (System.IO.Directory.Exists(basePath)) {
                string[] RPath = System.IO.Directory.GetDirectories(basePath, "R", SearchOption.TopDirectoryOnly);
                string[] RDll = null;

                if (RPath != null && RPath.Length > 0) {
                    foreach (string r in RPath) {
                        string[] archDirs = System.IO.Directory.GetDirectories(r, arc, SearchOption.AllDirectories);
                        if (archDirs != null && archDirs.Length > 0) {
                            foreach (string a in archDirs) {
                                RDll = System.IO.Directory.GetFiles(a, "R.dll", SearchOption.AllDirectories);
                                if (RDll != null && RDll.Length > 0) {
                                    Array.Sort(RDll);
                                    retval = DotEsl.Core.IO.Path.AppendRootMark(System.IO.Path.GetDirectoryName(RDll[RDll.Length - 1]));
                                    bFind = true;
                                    break;
                                }
                            }
                        }
                        if (bFind) {
                            break;
                        }
                    }
                }
            }

            return retval;
        }

        #endregion

        #region event handlers
        /// <summary>
        /// Runs on Shown, so the window is already visible while the label reports each search
        /// step. The title gets the process bitness, which tells the user which R architecture to
        /// pick.
        /// </summary>
        private void frmMain_Shown(object sender, EventArgs e) {
            this.Text = this.Text + " " + (Environment.Is64BitProcess ? "64bit" : "32bit");

            // Rソフトウェアのパスを設定
            if (!initializeR()) {
                string arch = Environment.Is64BitProcess ? "x64" : "i386";
                MessageBox.Show(string.Format("R Software is not found\r\nplease select R Software install path.\r\nex. 'C:\\Program Files\\R\\R-3.1.1\\bin\\{0}'", arch),
                    "Warnning", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e) {
            if (rEngine_ != null) {
                rEngine_.Dispose();
            }
        }

        /// <summary>
        /// Every "%WS%" in the embedded script is replaced with inputPath_ using forward slashes,
        /// so "C:\data\" becomes "C:/data/". The script is then split on "\n" and evaluated one
        /// line at a time with "\r" removed. If R was never initialized, rEngine_ is null and the
        /// first Evaluate throws, which lands in the catch below.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e) {

            this.Enabled = false;
            lblMsg.Text = "running GLM by R ...";
            Application.DoEvents();

            string script = Properties.Resources.GotLot_R.Replace("%WS%", inputPath_.Replace("\\","/"));
            string[] rcodes = script.Split('\n');

            try {
                foreach (string r in rcodes) {
                    rEngine_.Evaluate(r.Replace("\r", ""));
                }

                // csv exist?
                if (System.IO.File.Exists(outCsv1_) && System.IO.File.Exists(outCsv2_)) {
                    btnOutput.Enabled = true;
                } else {
                    MessageBox.Show("Output file is not found", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                
                lblMsg.Text = "GLM finished. please push 'create output'";
                Application.DoEvents();

            } catch (Exception exp) {
                Console.WriteLine(exp.Message);

                lblMsg.Text = "GLM process error\r\nplease retry 'Run GLM' or retry 'Import the data'";
                Application.DoEvents();
            }

            this.Enabled = true;
        }

        /// <summary>
        /// The docx is built before the xlsx. Both delete the files they read, so the button is
        /// disabled and another output needs a new GLM run.
        /// </summary>
        private void btnOutput_Click(object sender, EventArgs e) {

            createOutputDocx();
            createOutputXlsx();
            btnOutput.Enabled = false;

            lblMsg.Text = "OUTPUT is finished";
            Application.DoEvents();
        }

        /// <summary>
        /// Reads outCsv2_ line by line and splits on commas with quotes stripped. Row 1 is written
        /// as header text. In later rows, column 0 is parsed as an int and the rest as
        /// invariant-culture doubles, and blank cells are left empty. For example, "2001","1.23"
        /// becomes 2001 and 1.23.
        /// </summary>
        private void createOutputXlsx() {
            ClosedXML.Excel.XLWorkbook xls = new ClosedXML.Excel.XLWorkbook();
            ClosedXML.Excel.IXLWorksheet sheet = xls.AddWorksheet("sheet1");

            using (AsciiFileReader reader = new AsciiFileReader(outCsv2_)) {
                int rowIdx = 1;
                while (!reader.StreamReader.EndOfStream) {
                    string line = reader.StreamReader.ReadLine().Trim();
                    string[] cells = line.Split(',');

                    ClosedXML.Excel.IXLRow row = sheet.Row(rowIdx);
                    for (int i = 0; i < cells.Length; i++) {
                        if (rowIdx.Equals(1)) {
                            row.Cell(i + 1).SetValue(cells[i].Replace("\"", ""));
                        } else if (!cells[i].Trim().Equals("")) {
                            if (i.Equals(0)) {
                                row.Cell(i + 1).SetValue(int.Parse(cells[i].Replace("\"", "")));
                            } else {
                                row.Cell(i + 1).SetValue(double.Parse(cells[i].Replace("\"", ""), System.Globalization.CultureInfo.InvariantCulture));
                            }
                        }
                    }
                    rowIdx++;
                }
            }

            string baseName = System.IO.Path.GetFileNameWithoutExtension(originalFile_);
            // The name comes from the imported workbook, so "catch.xlsx" gives "catch_OBS+EST CPUE
            // with 95%CI.xlsx".
            xls.SaveAs(inputPath_ + baseName + "_OBS+EST CPUE with 95%CI.xlsx");
            xls.Dispose();

            // Errors while deleting are ignored, so a locked CSV is simply left in place.
            try {
                System.IO.File.Delete(outCsv2_);
            } catch { }

            lblMsg.Text = "'OBS+EST CPUE with 95%CI.xlsx' is saved";
            Application.DoEvents();
        }


        /// <summary>
        /// Removes any earlier docx of the same name, fills a 5 by 7 table from outCsv1_, adds a
        /// section break and the three plots, and saves. Afterwards it deletes the CSV and the EMF
        /// files, ignoring any deletion error.
        /// </summary>
        private void createOutputDocx() {
            string baseName = System.IO.Path.GetFileNameWithoutExtension(originalFile_);
            string docxFile = inputPath_ + baseName + "_OUTPUT.docx";
            
            if (System.IO.File.Exists(docxFile)) {
                System.IO.File.Delete(docxFile);
            }
            
            // Docx生成
            Novacode.DocX doc = Novacode.DocX.Create(docxFile);
            // The 5 by 7 size must match the loop bounds in setTable.
            Novacode.Table table = doc.AddTable(5, 7);
            table.Alignment = Novacode.Alignment.center;

            setTable(table);
            doc.InsertTable(table);

            doc.InsertSection();

            // add images
            addImages(doc);

            doc.Save();
            doc.Dispose();

            try {
                System.IO.File.Delete(outCsv1_);
                System.IO.File.Delete(inputPath_ + "plot.emf");
                System.IO.File.Delete(inputPath_ + "hist.emf");
                System.IO.File.Delete(inputPath_ + "qqplot.emf");
            } catch { }

            lblMsg.Text = "'OUTPUT.docx' is saved";
            Application.DoEvents();
        }


        /// <summary>
        /// Inserts plot.emf, hist.emf and qqplot.emf from inputPath_, each in its own paragraph,
        /// with a section break after the first two. Each plot therefore starts its own section.
        /// </summary>
        private void addImages(Novacode.DocX doc) {

            Novacode.Image img = doc.AddImage(inputPath_ + "plot.emf");
            Novacode.Paragraph p = doc.InsertParagraph();
            Novacode.Picture pic = img.CreatePicture();
            p.InsertPicture(pic, 0);
            doc.InsertSection();


            img = doc.AddImage(inputPath_ + "hist.emf");
            p = doc.InsertParagraph();
            pic = img.CreatePicture();
            p.InsertPicture(pic, 0);
            doc.InsertSection();


            img = doc.AddImage(inputPath_ + "qqplot.emf");
            p = doc.InsertParagraph();
            pic = img.CreatePicture();
            p.InsertPicture(pic, 0);
        }

        /// <summary>
        /// Reads exactly the first five lines of outCsv1_ and the first seven comma fields of each,
        /// with quotes stripped. The file must have at least five lines of at least seven fields;
        /// fewer makes ReadLine return null or the index run past the array.
        /// </summary>
        private void setTable(Novacode.Table table) {

            using (AsciiFileReader reader = new AsciiFileReader(outCsv1_)) {

                for (int i = 0; i < 5; i++) {
                    string line = reader.StreamReader.ReadLine().Trim();
                    string[] cells = line.Split(',');

                    for (int j = 0; j < 7; j++) {
                        table.Rows[i].Cells[j].Paragraphs.First().Append(cells[j].Replace("\"", ""));
                    }
                }
            }
        }

        /// <summary>
        /// Opens the dialog at the current path when that folder exists. A chosen folder that fails
        /// the architecture check triggers a warning and is cleared. A valid folder is saved, shown
        /// and added to PATH. An engine is created only when none exists yet; an engine already
        /// running is kept as it is.
        /// </summary>
        private void btnRPath_Click(object sender, EventArgs e) {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog()) {
                if (!txtRPath.Text.Equals("") && Directory.Exists(txtRPath.Text)) {
                    dlg.SelectedPath = txtRPath.Text;
                }
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    env_.RBinPath = DotEsl.Core.IO.Path.AppendRootMark(dlg.SelectedPath);
                    
                    if (Environment.Is64BitProcess) {
                        if (env_.RBinPath.Contains("i386")) {
                            MessageBox.Show("selected R Path is 32bit program. please select 64bit version.");
                            env_.RBinPath = string.Empty;
                        }
                    } else {
                        if (env_.RBinPath.Contains("x64")) {
                            MessageBox.Show("selected R Path is 64bit program. please select 32bit version.");
                            env_.RBinPath = string.Empty;
                        }
                    }

                    if (!env_.RBinPath.Equals("") && env_.RExists()) {
                        env_.SaveConfig();
                        txtRPath.Text = env_.RBinPath;

                        setREnv();
                        if (rEngine_ == null) {
                            try {
                                REngine.SetEnvironmentVariables(env_.RBinPath);
                                rEngine_ = REngine.GetInstance();
                                rEngine_.Initialize();
                                txtRPath.Text = env_.RBinPath;
                                lblMsg.Text = "R software is found.";
                            } catch (Exception exp) {
                                lblMsg.Text = "R software is not found!!!";
                                Console.WriteLine(exp.Message);
                                rEngine_ = null;
                            }
                        }
                    }
                }
            }
        }

        #endregion
    }
}
