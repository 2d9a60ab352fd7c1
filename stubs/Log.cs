// Stand-in for the host's logger: the host itself can't be had. Writes each message, as given, to standard output.
using System;

namespace LumosLIB.Kernel.Log
{
    public interface ILumosLog
    {
        void Info(string message, object[] args);
        void Error(string message, Exception e, object[] args);
        void Fatal(string message, Exception e, object[] args);
    }

    public class LumosLogger : ILumosLog
    {
        private readonly string Name;

        private LumosLogger(string name) { Name = name; }

        public static ILumosLog getInstance(Type type) { return new LumosLogger(type.Name); }

        public void Info(string message, object[] args) { Write("INFO", message); }
        public void Error(string message, Exception e, object[] args) { Write("ERROR", message + " " + e); }
        public void Fatal(string message, Exception e, object[] args) { Write("FATAL", message + " " + e); }

        private void Write(string level, string message) { Console.WriteLine(level + " " + Name + ": " + message); }
    }
}
