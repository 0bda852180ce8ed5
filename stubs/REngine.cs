// Stand-in: a small working replacement of R.NET's REngine, which no registry serves. Instead of
// loading R.dll it runs the R on PATH (Debian's r-base-core) as one child process and evaluates each
// line in that one session. Where that R has no win.metafile (R for Windows' EMF device), it also
// sets up a stand-in device that draws with postscript and turns the drawing into an EMF with pstoedit.
using System;
using System.Diagnostics;

namespace RDotNet {
    public class REngine : IDisposable {
        private const string EndMark = "@@REngine end@@";

        private const string WinMetafile = @"if (!exists('win.metafile')) {
  .emfFiles <- new.env()
  win.metafile <- function(filename = '', width = 7, height = 7, pointsize = 12) {
    ps <- tempfile(fileext = '.eps')
    postscript(ps, width = width, height = height, pointsize = pointsize, horizontal = FALSE, onefile = FALSE, paper = 'special', colormodel = 'rgb')
    assign(as.character(dev.cur()), c(ps, filename), envir = .emfFiles)
  }
  dev.off <- function(which = dev.cur()) {
    key <- as.character(which)
    ret <- grDevices::dev.off(which)
    if (exists(key, envir = .emfFiles, inherits = FALSE)) {
      f <- get(key, envir = .emfFiles)
      rm(list = key, envir = .emfFiles)
      system2('pstoedit', c('-q', '-dt', '-f', 'emf:-OO', shQuote(f[1]), shQuote(f[2])), stderr = FALSE)
      unlink(f[1])
    }
    invisible(ret)
  }
}";

        private static REngine instance_;
        private Process r_;

        public static void SetEnvironmentVariables(string rPath) {
            string path = System.Environment.GetEnvironmentVariable("PATH");
            System.Environment.SetEnvironmentVariable("PATH", rPath + System.IO.Path.PathSeparator + path);
        }

        public static REngine GetInstance() {
            if (instance_ == null) {
                instance_ = new REngine();
            }
            return instance_;
        }

        public void Initialize() {
            if (r_ != null) {
                return;
            }
            ProcessStartInfo info = new ProcessStartInfo("R", "--vanilla --slave");
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            r_ = Process.Start(info);
            r_.ErrorDataReceived += (s, e) => { if (e.Data != null) Console.Error.WriteLine(e.Data); };
            r_.BeginErrorReadLine();
            Evaluate(WinMetafile);
        }

        /// <summary>
        /// Evaluates code in the session's global environment. Throws with R's message when the
        /// code doesn't parse or R reports an error.
        /// </summary>
        public void Evaluate(string code) {
            string text = code.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "");
            r_.StandardInput.WriteLine("local({ m <- tryCatch({ eval(parse(text = \"" + text + "\"), envir = globalenv()); '' }, "
                + "error = function(e) conditionMessage(e)); cat('" + EndMark + "', gsub('\\n', ' ', m), '\\n', sep = ''); flush(stdout()) })");
            r_.StandardInput.Flush();

            string line;
            while ((line = r_.StandardOutput.ReadLine()) != null) {
                int mark = line.IndexOf(EndMark);
                if (mark != 0) {
                    Console.WriteLine(mark < 0 ? line : line.Substring(0, mark));
                }
                if (mark >= 0) {
                    string message = line.Substring(mark + EndMark.Length);
                    if (message.Length > 0) {
                        throw new Exception(message);
                    }
                    return;
                }
            }
            throw new Exception("R has ended.");
        }

        public void Dispose() {
            if (r_ != null) {
                r_.StandardInput.Close();
                r_.WaitForExit();
                r_.Dispose();
                r_ = null;
            }
            instance_ = null;
        }
    }
}
