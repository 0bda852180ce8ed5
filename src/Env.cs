/*
 * Keeps the folder of the R binaries between runs by storing it as JSON in config.json under the
 * base class's configPath_, and loads it in the constructor when that file exists. RExists checks
 * the stored folder and clears it when its architecture does not match the running process.
 * SaveConfig writes the current value back, and logging is switched off.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

using DotEsl.Core;
using DotEsl.Core.Environment;
using DotEsl.Core.IO;
using DotEsl.Core.Serialization;

namespace CpusStandardizationByGLM {
    [DataContract]
    public class Env : AppEnv2 {

        private string configName_;
        private string rBinPath_;

        /// <summary>
        /// RBinPath is the one member this class marks with DataMember, so it is the value that
        /// goes to and from config.json.
        /// </summary>
        [DataMember]
        public string RBinPath {
            get { return rBinPath_; }
            set { rBinPath_ = value; }
        }
        

        public Env()
            : base("CpueGLM", false, AppEnv2.USER_PATH_TYPE.Roaming) {
            initialize();
        }

        private void initialize() {

            configName_ = configPath_ + @"config.json";
            
            if (System.IO.File.Exists(configName_)) {
                // load config File
                loadConfig();
            } 
        }

        /// <summary>
        /// Checks run in order: null or empty, the directory exists, the architecture matches, then
        /// R.dll is present. "R.dll" is appended by plain concatenation, so the folder must already
        /// end with a separator. This check can change state: a 64-bit process given
        /// "...\bin\i386\" has RBinPath set to empty before it returns false.
        /// </summary>
        public Boolean RExists() {
            if (rBinPath_ == null) {
                return false;
            }
            if (rBinPath_.Equals("")) {
                return false;
            }
            if (!Directory.Exists(rBinPath_)) {
                return false;
            }
            
            string rDllPath = rBinPath_ + @"R.dll";

            if (System.Environment.Is64BitProcess && rBinPath_.Contains("i386")) {
                rBinPath_ = String.Empty;
                return false;
            } else if (!System.Environment.Is64BitProcess && rBinPath_.Contains("x64")) {
                rBinPath_ = String.Empty;
                return false;
            }

            if (!System.IO.File.Exists(rDllPath)) {
                return false;
            }

            return true;
        }

        private void loadConfig() {
            Env env = JsonSerializer.Read(configName_, typeof(Env)) as Env;
            // Only RBinPath is copied from the deserialized object into this instance.
            this.RBinPath = env.RBinPath;
        }

        public void SaveConfig() {
            JsonSerializer.Write(configName_, this, typeof(Env));
        }

        protected override LOG_LEVEL getLogLevel() {
            return LOG_LEVEL.OFF;
        }
    }
}
