// Stand-in: a small working replacement of DotEsl.Core, the maker's base library, which no registry
// serves. It holds only the members that src/ calls.
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace DotEsl.Core {
    public enum LOG_LEVEL { OFF }
}

namespace DotEsl.Core.Environment {
    /// <summary>
    /// Keeps the application's folder under the user's application-data folder in configPath_.
    /// </summary>
    [DataContract]
    public abstract class AppEnv2 {
        public enum USER_PATH_TYPE { Roaming }

        protected string configPath_;

        protected AppEnv2(string appName, bool useLog, USER_PATH_TYPE pathType) {
            string root = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            configPath_ = DotEsl.Core.IO.Path.AppendRootMark(System.IO.Path.Combine(root, appName));
            Directory.CreateDirectory(configPath_);
        }

        protected abstract LOG_LEVEL getLogLevel();
    }
}

namespace DotEsl.Core.IO {
    public static class Path {
        public static string AppendRootMark(string path) {
            if (path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())) {
                return path;
            }
            return path + System.IO.Path.DirectorySeparatorChar;
        }
    }

    public class AsciiFileReader : IDisposable {
        public StreamReader StreamReader { get; private set; }

        public AsciiFileReader(string path) {
            StreamReader = new StreamReader(path);
        }

        public void Dispose() {
            StreamReader.Dispose();
        }
    }

    /// <summary>
    /// Writes plain text without a byte-order mark.
    /// </summary>
    public class AsciiFileWriter : IDisposable {
        public StreamWriter StreamWriter { get; private set; }

        public AsciiFileWriter(string path) {
            StreamWriter = new StreamWriter(path);
        }

        public void Dispose() {
            StreamWriter.Dispose();
        }
    }
}

namespace DotEsl.Core.Serialization {
    public static class JsonSerializer {
        public static object Read(string path, Type type) {
            using (FileStream s = File.OpenRead(path)) {
                return new DataContractJsonSerializer(type).ReadObject(s);
            }
        }

        public static void Write(string path, object obj, Type type) {
            using (FileStream s = File.Create(path)) {
                new DataContractJsonSerializer(type).WriteObject(s, obj);
            }
        }
    }
}
