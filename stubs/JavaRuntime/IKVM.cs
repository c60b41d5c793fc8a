// Replacement of the Java runtime (IKVM.Attributes, IKVM.Runtime) for the translated decrypter.
namespace IKVM.Attributes
{
    /// <summary>Java line numbers that IKVM kept on translated methods; carries no behaviour.</summary>
    [System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Constructor)]
    public sealed class LineNumberTableAttribute : System.Attribute
    {
        public LineNumberTableAttribute(ushort lineNumber) { }
        public LineNumberTableAttribute(byte[] table) { }
    }
}

namespace IKVM.Runtime
{
    public static class ByteCodeHelper
    {
        public enum MapFlags { None = 0, NoRemapping = 1, Unused = 2 }

        /// <summary>
        /// What a Java "catch (T e)" sees of a .NET exception: a Java exception as it is, the .NET ones that
        /// Java knows under another name mapped to it (null, index, cast, arithmetic), else null (not caught).
        /// </summary>
        public static T MapException<T>(System.Exception x, MapFlags mode) where T : System.Exception
        {
            System.Exception mapped = x;
            if (!(x is java.lang.Throwable) && (mode & MapFlags.NoRemapping) == 0)
            {
                if (x is System.NullReferenceException) mapped = new java.lang.NullPointerException(null, x);
                else if (x is System.IndexOutOfRangeException) mapped = new java.lang.ArrayIndexOutOfBoundsException(x.Message, x);
                else if (x is System.InvalidCastException) mapped = new java.lang.ClassCastException(x.Message, x);
                else if (x is System.ArithmeticException) mapped = new java.lang.ArithmeticException(x.Message, x);
            }
            return mapped as T;
        }
    }
}
