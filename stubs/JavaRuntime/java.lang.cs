// Replacement of the Java runtime (java.lang, as IKVM exposes it) for the translated decrypter.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace java.lang
{
    public class Object { }

    /// <summary>Java string rules as IKVM's static helpers over System.String.</summary>
    public static class String
    {
        /// <summary>new String(bytes): decodes with the platform default charset.</summary>
        public static string newhelper(byte[] bytes) => global::System.Text.Encoding.Default.GetString(bytes);

        public static byte[] instancehelper_getBytes(string s) => global::System.Text.Encoding.Default.GetBytes(s);

        /// <summary>Removes every char &lt;= ' ' from both ends (not Unicode white space).</summary>
        public static string instancehelper_trim(string s)
        {
            int st = 0, len = s.Length;
            while (st < len && s[st] <= ' ') st++;
            while (st < len && s[len - 1] <= ' ') len--;
            return (st > 0 || len < s.Length) ? s.Substring(st, len - st) : s;
        }

        /// <summary>split(regex) with limit 0: no leading empty string for a zero-width match at 0, trailing empties dropped.</summary>
        public static string[] instancehelper_split(string s, string regex)
        {
            var list = new List<string>();
            int index = 0;
            bool matched = false;
            for (Match m = new Regex(regex).Match(s); m.Success; m = m.NextMatch())
            {
                matched = true;
                if (index == 0 && m.Index == 0 && m.Length == 0) continue;
                list.Add(s.Substring(index, m.Index - index));
                index = m.Index + m.Length;
            }
            if (!matched) return new[] { s };
            list.Add(s.Substring(index));
            int size = list.Count;
            while (size > 0 && list[size - 1].Length == 0) size--;
            return list.GetRange(0, size).ToArray();
        }

        public static bool instancehelper_equals(string s, object o)
        {
            if (s == null) throw new NullPointerException();
            return o is string other && string.Equals(s, other, global::System.StringComparison.Ordinal);
        }

        public static int instancehelper_length(string s) => s.Length;

        public static char instancehelper_charAt(string s, int index)
        {
            if (index < 0 || index >= s.Length) throw new StringIndexOutOfBoundsException("index " + index + ", length " + s.Length);
            return s[index];
        }

        public static bool instancehelper_startsWith(string s, string prefix) =>
            s.StartsWith(prefix, global::System.StringComparison.Ordinal);

        public static string instancehelper_substring(string s, int beginIndex) =>
            instancehelper_substring(s, beginIndex, s.Length);

        public static string instancehelper_substring(string s, int beginIndex, int endIndex)
        {
            if (beginIndex < 0 || endIndex > s.Length || beginIndex > endIndex)
                throw new StringIndexOutOfBoundsException("begin " + beginIndex + ", end " + endIndex + ", length " + s.Length);
            return s.Substring(beginIndex, endIndex - beginIndex);
        }

        public static int instancehelper_indexOf(string s, string str) => s.IndexOf(str, global::System.StringComparison.Ordinal);

        public static int instancehelper_lastIndexOf(string s, string str) => s.LastIndexOf(str, global::System.StringComparison.Ordinal);

        public static string valueOf(object obj) => obj == null ? "null" : obj.ToString();
    }

    public sealed class StringBuilder
    {
        private readonly global::System.Text.StringBuilder sb;
        public StringBuilder() { sb = new global::System.Text.StringBuilder(); }
        public StringBuilder(string str)
        {
            if (str == null) throw new NullPointerException();
            sb = new global::System.Text.StringBuilder(str);
        }
        public StringBuilder append(string str) { sb.Append(str ?? "null"); return this; }
        public StringBuilder append(char c) { sb.Append(c); return this; }
        public StringBuilder append(int i) { sb.Append(i.ToString(global::System.Globalization.CultureInfo.InvariantCulture)); return this; }
        public StringBuilder append(long l) { sb.Append(l.ToString(global::System.Globalization.CultureInfo.InvariantCulture)); return this; }
        public string toString() => sb.ToString();
        public override string ToString() => sb.ToString();
    }

    public static class System
    {
        public static readonly java.io.PrintStream @out = new java.io.PrintStream(global::System.Console.Out);
        public static readonly java.io.PrintStream err = new java.io.PrintStream(global::System.Console.Error);
    }

    public static class Integer
    {
        /// <summary>Decimal digits with an optional sign; anything else (blanks too) is a NumberFormatException.</summary>
        public static int parseInt(string s)
        {
            if (s == null) throw new NumberFormatException("null");
            if (s.IndexOf('\0') >= 0 || !int.TryParse(s, global::System.Globalization.NumberStyles.AllowLeadingSign,
                    global::System.Globalization.CultureInfo.InvariantCulture, out int value))
                throw new NumberFormatException("For input string: \"" + s + "\"");
            return value;
        }
    }

    /// <summary>java.lang.Throwable: a .NET exception, so C# catch clauses work.</summary>
    public class Throwable : global::System.Exception
    {
        private readonly string detailMessage;
        public Throwable() { }
        public Throwable(string message) : base(message) { detailMessage = message; }
        public Throwable(string message, global::System.Exception cause) : base(message, cause) { detailMessage = message; }

        public virtual string getMessage() => detailMessage;

        public virtual void printStackTrace() => instancehelper_printStackTrace(this);

        /// <summary>Prints "class: message" and the stack trace to standard error, as Java does.</summary>
        public static void instancehelper_printStackTrace(global::System.Exception x)
        {
            string msg = x is Throwable t ? t.getMessage() : x.Message;
            string text = x.GetType().FullName + (msg != null ? ": " + msg : "");
            if (x.StackTrace != null) text += global::System.Environment.NewLine + x.StackTrace;
            if (x.InnerException != null) text += global::System.Environment.NewLine + "Caused by: " + x.InnerException;
            System.err.println(text);
        }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
        public Exception(string message, global::System.Exception cause) : base(message, cause) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
        public RuntimeException(string message, global::System.Exception cause) : base(message, cause) { }
    }

    // The runtime exceptions that the Java code can meet (IKVM maps the .NET ones onto them).
    public class NullPointerException : RuntimeException
    {
        public NullPointerException() { }
        public NullPointerException(string message, global::System.Exception cause) : base(message, cause) { }
    }
        public class ClassCastException : RuntimeException { public ClassCastException(string message, global::System.Exception cause) : base(message, cause) { } }
    public class ArithmeticException : RuntimeException { public ArithmeticException(string message, global::System.Exception cause) : base(message, cause) { } }
    public class IndexOutOfBoundsException : RuntimeException
    {
        public IndexOutOfBoundsException(string message) : base(message) { }
        public IndexOutOfBoundsException(string message, global::System.Exception cause) : base(message, cause) { }
    }
    public class ArrayIndexOutOfBoundsException : IndexOutOfBoundsException { public ArrayIndexOutOfBoundsException(string message, global::System.Exception cause) : base(message, cause) { } }
    public class StringIndexOutOfBoundsException : IndexOutOfBoundsException { public StringIndexOutOfBoundsException(string message) : base(message) { } }
    public class IllegalArgumentException : RuntimeException { public IllegalArgumentException(string message) : base(message) { } }
    public class NumberFormatException : IllegalArgumentException { public NumberFormatException(string message) : base(message) { } }
    public class IllegalStateException : RuntimeException { public IllegalStateException(string message) : base(message) { } }
}
