using System.Collections.Generic;
using MojoSharp.Compilator;

namespace MojoSharp.Parseator.Report
{
    // Checks a script's text against the grammar that the compiler (MojoSharp.Compilator.Compiler) turns into bytecode.
    public static class ParseReporter
    {
        public class ParseReport
        {
            readonly List<string> errors = new List<string>();
            public void Add(string e) => errors.Add(e);
            public List<string> GetAllErrors() => errors;
        }

        public static ParseReport Report(string code)
        {
            var report = new ParseReport();
            try { Compiler.Compile(code); }
            catch (System.FormatException e) { report.Add(e.Message); }
            return report;
        }
    }
}
