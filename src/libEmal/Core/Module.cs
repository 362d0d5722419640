using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace libEmal
{
    /// <summary>
    /// A unit of source, from a file or from code.
    /// </summary>
    public class Module
    {
        public readonly FileInfo File;
        readonly string code;
        public int Index;

        public Module(FileInfo file)
        {
            if (!file.Exists)
                throw new FileNotFoundException("file not found", file.FullName);
            File = file;
        }

        public Module(string code)
        {
            if (code == null)
                throw new ArgumentNullException("code");
            this.code = code;
        }

        public bool IsFileStream { get { return File != null; } }

        public string Code { get { return code ?? System.IO.File.ReadAllText(File.FullName); } }

        public string Name { get { return IsFileStream ? File.Name : "(code)"; } }

        public Stream GetStream()
        {
            return IsFileStream ? (Stream)File.OpenRead() : new MemoryStream(Encoding.UTF8.GetBytes(code));
        }
    }

    /// <summary>
    /// The input module and, apart from it, the modules it loaded, each found again by its Index.
    /// </summary>
    public class LoadChain
    {
        readonly List<Module> modules = new List<Module>();

        public Module InputModule;

        public void Add(Module module)
        {
            module.Index = modules.Count;
            modules.Add(module);
        }

        public int Count { get { return modules.Count; } }

        public Module Get(int index)
        {
            return modules[index];
        }

        /// <summary>
        /// The loaded module read from this file, or null.
        /// </summary>
        public Module Get(FileInfo file)
        {
            return modules.Find(module => module.IsFileStream && module.File.FullName == file.FullName);
        }
    }
}
