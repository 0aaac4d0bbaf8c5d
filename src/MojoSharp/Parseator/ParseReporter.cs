using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace MojoSharp.Parseator.Report
{
    // Checks a script's text against the smallest grammar the bytecode (MojoSharp.Common.InstructionId) can express:
    //   stmt := name '=' expr | Class.Method '(' args ')' | 'if' expr 'then' stmt* ['else' stmt*] 'end' | 'while' expr 'do' stmt* 'end'
    //   expr := sum [('<' | '==') sum];  sum := unary {'+' unary};  unary := 'not' unary | number | "string" | true | false | name | call | '(' expr ')'
    // ';' and line ends separate statements. This is an assumption (no compiler from text exists in the program).
    public static class ParseReporter
    {
        public class ParseReport
        {
            readonly List<string> errors = new List<string>();
            public void Add(string e) => errors.Add(e);
            public List<string> GetAllErrors() => errors;
        }

        static readonly Regex token = new Regex("\\s*(\"[^\"]*\"|\\d+(\\.\\d+)?|[A-Za-z_]\\w*|==|[=<+().,;])");

        public static ParseReport Report(string code)
        {
            var report = new ParseReport();
            var t = new List<string>();
            int at = 0;
            while (at < code.Length)
            {
                var m = token.Match(code, at);
                if (!m.Success || m.Index != at) { if (code.Substring(at).Trim().Length > 0) report.Add("unexpected character at " + at); break; }
                t.Add(m.Groups[1].Value);
                at += m.Length;
            }
            if (report.GetAllErrors().Count == 0) new Parser(t, report).Program();
            return report;
        }

        class Parser
        {
            readonly List<string> t; readonly ParseReport r; int i;
            public Parser(List<string> tokens, ParseReport report) { t = tokens; r = report; }
            string Peek => i < t.Count ? t[i] : null;
            bool Accept(string s) { if (Peek != s) return false; i++; return true; }
            void Expect(string s) { if (!Accept(s)) throw new System.FormatException("expected '" + s + "' but found '" + (Peek ?? "end of script") + "'"); }
            static bool Name(string s) => s != null && (char.IsLetter(s[0]) || s[0] == '_') && !Keywords.Contains(s);
            static readonly HashSet<string> Keywords = new HashSet<string> { "if", "then", "else", "end", "while", "do", "not", "true", "false" };

            public void Program()
            {
                try { while (Peek != null) Statement(); }
                catch (System.FormatException e) { r.Add(e.Message); }
            }

            void Block(params string[] ends) { while (Peek != null && System.Array.IndexOf(ends, Peek) < 0) Statement(); }

            void Statement()
            {
                if (Accept(";")) return;
                if (Accept("if")) { Expr(); Expect("then"); Block("else", "end"); if (Accept("else")) Block("end"); Expect("end"); return; }
                if (Accept("while")) { Expr(); Expect("do"); Block("end"); Expect("end"); return; }
                if (!Name(Peek)) throw new System.FormatException("unexpected '" + Peek + "'");
                i++;
                if (Accept("=")) { Expr(); return; }
                Call();
            }

            void Call() { Expect("."); if (!Name(Peek)) throw new System.FormatException("method name expected"); i++; Expect("("); if (!Accept(")")) { do Expr(); while (Accept(",")); Expect(")"); } }

            void Expr() { Sum(); if (Accept("<") || Accept("==")) Sum(); }
            void Sum() { Unary(); while (Accept("+")) Unary(); }
            void Unary()
            {
                if (Accept("not")) { Unary(); return; }
                if (Accept("(")) { Expr(); Expect(")"); return; }
                var s = Peek;
                if (s == null) throw new System.FormatException("value expected at end of script");
                i++;
                if (s == "true" || s == "false" || s[0] == '"' || char.IsDigit(s[0])) return;
                if (!Name(s)) throw new System.FormatException("unexpected '" + s + "'");
                if (Peek == ".") Call();
            }
        }
    }
}
