// Replacement of the Java runtime (java.io) for the translated decrypter: Java's file and stream rules over System.IO.
using SysFile = System.IO.File;
using SysDirectory = System.IO.Directory;
using SysPath = System.IO.Path;

namespace java.io
{
    public class IOException : java.lang.Exception
    {
        public IOException(string message) : base(message) { }
        public IOException(string message, System.Exception cause) : base(message, cause) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
        public FileNotFoundException(string message, System.Exception cause) : base(message, cause) { }
    }

    public class UnsupportedEncodingException : IOException
    {
        public UnsupportedEncodingException(string message, System.Exception cause) : base(message, cause) { }
    }

    public class PrintStream
    {
        private readonly System.IO.TextWriter writer;
        public PrintStream(System.IO.TextWriter writer) { this.writer = writer; }
        public void println(string s) => writer.WriteLine(s ?? "null");
        public void println(int i) => writer.WriteLine(i);
        public void println(long l) => writer.WriteLine(l);
    }

    public class File
    {
        private readonly string path;

        public File(string pathname)
        {
            if (pathname == null) throw new java.lang.NullPointerException();
            path = Normalize(pathname);
        }

        public File(string parent, string child)
        {
            if (child == null) throw new java.lang.NullPointerException();
            if (parent == null) { path = Normalize(child); return; }
            string p = Normalize(parent), c = Normalize(child);
            path = p.Length == 0 ? SysPath.DirectorySeparatorChar + c
                : (p[p.Length - 1] == SysPath.DirectorySeparatorChar ? p + c : p + SysPath.DirectorySeparatorChar + c);
        }

        /// <summary>Java's normal form: the platform separator, no doubled or trailing separators.</summary>
        private static string Normalize(string p)
        {
            char sep = SysPath.DirectorySeparatorChar;
            if (sep == '\\') p = p.Replace('/', '\\');
            var sb = new System.Text.StringBuilder(p.Length);
            for (int i = 0; i < p.Length; i++)
            {
                // keep a leading double separator on Windows (UNC)
                if (p[i] == sep && sb.Length > 0 && sb[sb.Length - 1] == sep && !(sep == '\\' && i == 1)) continue;
                sb.Append(p[i]);
            }
            if (sb.Length > 1 && sb[sb.Length - 1] == sep && !(sep == '\\' && sb.Length == 3 && sb[1] == ':')) sb.Length--;
            return sb.ToString();
        }

        public bool exists() => SysFile.Exists(path) || SysDirectory.Exists(path);
        public bool isDirectory() => SysDirectory.Exists(path);
        public bool isFile() => SysFile.Exists(path);
        public long length() => SysFile.Exists(path) ? new System.IO.FileInfo(path).Length : 0L;
        /// <summary>The path itself when absolute, else resolved against the working folder (no "." or ".." folding).</summary>
        public string getAbsolutePath() => SysPath.IsPathRooted(path) ? path : SysPath.Combine(System.Environment.CurrentDirectory, path);

        /// <summary>Creates this one directory; false if it exists or its parent does not.</summary>
        public bool mkdir()
        {
            try
            {
                if (exists()) return false;
                string parent = SysPath.GetDirectoryName(SysPath.GetFullPath(path));
                if (parent != null && !SysDirectory.Exists(parent)) return false;
                SysDirectory.CreateDirectory(path);
                return true;
            }
            catch (System.Exception) { return false; }
        }

        /// <summary>Deletes a file or an empty directory.</summary>
        public bool delete()
        {
            try
            {
                if (SysFile.Exists(path)) { SysFile.Delete(path); return true; }
                if (SysDirectory.Exists(path)) { SysDirectory.Delete(path, false); return true; }
            }
            catch (System.Exception) { }
            return false;
        }

        /// <summary>Creates an empty file if none exists; false if one does.</summary>
        public bool createNewFile()
        {
            if (exists()) return false;
            try
            {
                using (new System.IO.FileStream(path, System.IO.FileMode.CreateNew, System.IO.FileAccess.Write)) { }
                return true;
            }
            catch (System.IO.IOException) when (exists()) { return false; }
            catch (System.Exception e) when (e is System.IO.IOException || e is System.UnauthorizedAccessException)
            {
                throw new IOException(e.Message, e);
            }
        }

        public bool renameTo(File dest)
        {
            if (dest == null) throw new java.lang.NullPointerException();
            try
            {
                if (SysDirectory.Exists(path)) { SysDirectory.Move(path, dest.path); return true; }
                if (!SysFile.Exists(path)) return false;
                if (SysFile.Exists(dest.path) && SysPath.DirectorySeparatorChar == '/') SysFile.Delete(dest.path);
                SysFile.Move(path, dest.path);
                return true;
            }
            catch (System.Exception) { return false; }
        }

        public override string ToString() => path;
    }

    public abstract class InputStream
    {
        public abstract int read();

        public virtual int read(byte[] b) => read(b, 0, b.Length);

        public abstract int read(byte[] b, int off, int len);

        public virtual void close() { }

        internal static void CheckRange(byte[] b, int off, int len)
        {
            if (b == null) throw new java.lang.NullPointerException();
            if (off < 0 || len < 0 || len > b.Length - off) throw new java.lang.IndexOutOfBoundsException("off " + off + ", len " + len + ", length " + b.Length);
        }
    }

    public class FileInputStream : InputStream
    {
        private readonly System.IO.FileStream stream;

        public FileInputStream(File file) : this(file.ToString()) { }

        public FileInputStream(string name)
        {
            try
            {
                if (SysDirectory.Exists(name)) throw new FileNotFoundException(name + " (Is a directory)");
                stream = new System.IO.FileStream(name, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite | System.IO.FileShare.Delete);
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is System.UnauthorizedAccessException || e is System.ArgumentException || e is System.NotSupportedException)
            {
                throw new FileNotFoundException(name + " (" + e.Message + ")", e);
            }
        }

        public override int read()
        {
            try { return stream.ReadByte(); }
            catch (System.Exception e) when (e is System.IO.IOException || e is System.ObjectDisposedException) { throw new IOException(e.Message, e); }
        }

        public override int read(byte[] b, int off, int len)
        {
            CheckRange(b, off, len);
            if (len == 0) return 0;
            try
            {
                int n = stream.Read(b, off, len);
                return n == 0 ? -1 : n;
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is System.ObjectDisposedException) { throw new IOException(e.Message, e); }
        }

        public override void close() => stream.Dispose();
    }

    public class BufferedInputStream : InputStream
    {
        private readonly InputStream @in;

        public BufferedInputStream(InputStream @in) { this.@in = @in; }

        public override int read() => @in.read();

        /// <summary>Reads until len bytes are read or the end of the file; -1 when nothing is left.</summary>
        public override int read(byte[] b, int off, int len)
        {
            CheckRange(b, off, len);
            if (len == 0) return 0;
            int total = 0;
            while (total < len)
            {
                int n = @in.read(b, off + total, len - total);
                if (n <= 0) break;
                total += n;
            }
            return total == 0 ? -1 : total;
        }

        public override void close() => @in.close();
    }

    public abstract class OutputStream
    {
        public abstract void write(int b);

        public virtual void write(byte[] b) => write(b, 0, b.Length);

        public abstract void write(byte[] b, int off, int len);

        public virtual void flush() { }

        public virtual void close() { }
    }

    public class FileOutputStream : OutputStream
    {
        private readonly System.IO.FileStream stream;

        public FileOutputStream(File file) : this(file.ToString()) { }

        public FileOutputStream(string name)
        {
            try
            {
                if (SysDirectory.Exists(name)) throw new FileNotFoundException(name + " (Is a directory)");
                stream = new System.IO.FileStream(name, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite);
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is System.UnauthorizedAccessException || e is System.ArgumentException || e is System.NotSupportedException)
            {
                throw new FileNotFoundException(name + " (" + e.Message + ")", e);
            }
        }

        public override void write(int b) => Io(() => stream.WriteByte((byte)b));

        public override void write(byte[] b, int off, int len)
        {
            InputStream.CheckRange(b, off, len);
            Io(() => stream.Write(b, off, len));
        }

        public override void flush() => Io(() => stream.Flush());

        public override void close() => stream.Dispose();

        private static void Io(System.Action action)
        {
            try { action(); }
            catch (System.Exception e) when (e is System.IO.IOException || e is System.ObjectDisposedException) { throw new IOException(e.Message, e); }
        }
    }

    public class BufferedOutputStream : OutputStream
    {
        private readonly OutputStream @out;
        private readonly byte[] buf;
        private int count;

        public BufferedOutputStream(OutputStream @out) : this(@out, 8192) { }

        public BufferedOutputStream(OutputStream @out, int size)
        {
            if (size <= 0) throw new java.lang.IllegalArgumentException("Buffer size <= 0");
            this.@out = @out;
            buf = new byte[size];
        }

        public override void write(int b)
        {
            if (count >= buf.Length) FlushBuffer();
            buf[count++] = (byte)b;
        }

        public override void write(byte[] b, int off, int len)
        {
            InputStream.CheckRange(b, off, len);
            if (len >= buf.Length) { FlushBuffer(); @out.write(b, off, len); return; }
            if (len > buf.Length - count) FlushBuffer();
            System.Array.Copy(b, off, buf, count, len);
            count += len;
        }

        public override void flush() { FlushBuffer(); @out.flush(); }

        public override void close()
        {
            try { flush(); }
            finally { @out.close(); }
        }

        private void FlushBuffer()
        {
            if (count > 0) { @out.write(buf, 0, count); count = 0; }
        }
    }
}
