using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using MojoSharp.Common;

namespace MojoSharp.Compilator
{
    // Compiles a script's text to the bytecode (MojoSharp.Common.InstructionId), in the smallest grammar the instructions express:
    //   stmt := name '=' expr | Class.Method '(' args ')' | 'if' expr 'then' stmt* ['else' stmt*] 'end' | 'while' expr 'do' stmt* 'end'
    //   expr := sum [('<' | '==') sum];  sum := unary {'+' unary};  unary := 'not' unary | number | "string" | true | false | name | call | '(' expr ')'
    // ';' and line ends separate statements. A call pushes its arguments in order and the native method pops them, pushing its
    // result if it has one. A script that breaks the grammar throws FormatException.
    public class Compiler
    {
        static readonly Regex token = new Regex("\\s*(\"[^\"]*\"|\\d+(\\.\\d+)?|[A-Za-z_]\\w*|==|[=<+().,;])");
        static readonly HashSet<string> Keywords = new HashSet<string> { "if", "then", "else", "end", "while", "do", "not", "true", "false" };

        readonly List<string> tokens = new List<string>();
        readonly List<object> code = new List<object>();
        int position;

        public static ByteCode Compile(string script)
        {
            var compiler = new Compiler();
            for (int at = 0; at < script.Length;)
            {
                var m = token.Match(script, at);
                if (!m.Success || m.Index != at)
                {
                    if (script.Substring(at).Trim().Length > 0) throw new FormatException("unexpected character at " + at);
                    break;
                }
                compiler.tokens.Add(m.Groups[1].Value);
                at += m.Length;
            }
            while (compiler.Peek != null) compiler.Statement();
            return new ByteCode(compiler.code.ToArray());
        }

        string Peek => position < tokens.Count ? tokens[position] : null;
        bool Accept(string s) { if (Peek != s) return false; position++; return true; }
        void Expect(string s) { if (!Accept(s)) throw new FormatException("expected '" + s + "' but found '" + (Peek ?? "end of script") + "'"); }
        static bool IsName(string s) => s != null && (char.IsLetter(s[0]) || s[0] == '_') && !Keywords.Contains(s);
        void Block(params string[] ends) { while (Peek != null && Array.IndexOf(ends, Peek) < 0) Statement(); }
        void Emit(params object[] items) => code.AddRange(items);

        // A jump whose offset is set when its target is known; returns the offset's index.
        int JumpFrom(InstructionId id)
        {
            Emit(id, 0);
            return code.Count - 1;
        }

        // Jumps are relative to the offset's index, the next item read being the one after it.
        void Land(int offset) => code[offset] = code.Count - offset - 1;

        void Statement()
        {
            if (Accept(";")) return;
            if (Accept("if"))
            {
                Expr();
                Expect("then");
                int skip = JumpFrom(InstructionId.JumpIfFalse);
                Block("else", "end");
                if (Accept("else"))
                {
                    int over = JumpFrom(InstructionId.Jump);
                    Land(skip);
                    Block("end");
                    skip = over;
                }
                Expect("end");
                Land(skip);
                return;
            }
            if (Accept("while"))
            {
                int top = code.Count;
                Expr();
                Expect("do");
                int exit = JumpFrom(InstructionId.JumpIfFalse);
                Block("end");
                Expect("end");
                Emit(InstructionId.Jump, top - code.Count - 2);
                Land(exit);
                return;
            }
            var name = Peek;
            if (!IsName(name)) throw new FormatException("unexpected '" + name + "'");
            position++;
            if (Accept("="))
            {
                Expr();
                Emit(InstructionId.Store, name);
                return;
            }
            Call(name);
        }

        void Call(string className)
        {
            Expect(".");
            var method = Peek;
            if (!IsName(method)) throw new FormatException("method name expected");
            position++;
            Expect("(");
            if (!Accept(")"))
            {
                do Expr(); while (Accept(","));
                Expect(")");
            }
            Emit(InstructionId.Call, className, method);
        }

        void Expr()
        {
            Sum();
            if (Accept("<")) { Sum(); Emit(InstructionId.Less); }
            else if (Accept("==")) { Sum(); Emit(InstructionId.Equal); }
        }

        void Sum()
        {
            Unary();
            while (Accept("+")) { Unary(); Emit(InstructionId.Add); }
        }

        void Unary()
        {
            if (Accept("not")) { Unary(); Emit(InstructionId.Not); return; }
            if (Accept("(")) { Expr(); Expect(")"); return; }
            var s = Peek;
            if (s == null) throw new FormatException("value expected at end of script");
            position++;
            if (s == "true" || s == "false") Emit(InstructionId.PushConst, s == "true");
            else if (s[0] == '"') Emit(InstructionId.PushConst, s.Substring(1, s.Length - 2));
            else if (char.IsDigit(s[0])) Emit(InstructionId.PushConst, float.Parse(s, CultureInfo.InvariantCulture));
            else if (!IsName(s)) throw new FormatException("unexpected '" + s + "'");
            else if (Peek == ".") Call(s);
            else Emit(InstructionId.Load, s);
        }
    }
}
