// Stand-in for Mono.Android's Java.* bindings: Java.Lang.Object (the base of every Android object),
// Java exceptions, Java.IO files and streams on the host's file system, Java.Util.Regex patterns.
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Java.Lang
{
    /// <summary>The base of bound Java objects. Boxes plain values the app hands over as Java objects.</summary>
    public class Object : IDisposable
    {
        readonly object boxed;
        public Object() { }
        /// <summary>
        /// The handle and ownership are ignored, and the object wraps nothing. In Mono.Android,
        /// this constructor binds the managed object to an existing Java object.
        /// </summary>
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        Object(object value) { boxed = value; }
        /// <summary>
        /// Nothing is released here. Mono.Android's Dispose frees the object's Java reference.
        /// </summary>
        public virtual void Dispose() { }
        public override string ToString() => boxed?.ToString() ?? base.ToString();
        public static implicit operator Object(int value) => new Object(value);
        public static explicit operator int(Object value) => Convert.ToInt32(value.boxed);
        internal static Object Box(object value) => value as Object ?? (value == null ? null : new Object(value));
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
        public Exception(string message, System.Exception inner) : base(message, inner) { }
        public void PrintStackTrace() => Console.Error.WriteLine(ToString());
    }
    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }
    public class IllegalStateException : RuntimeException { public IllegalStateException(string message) : base(message) { } }
    public class UnsupportedOperationException : RuntimeException { public UnsupportedOperationException(string message) : base(message) { } }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
        public IOException(string message, System.Exception inner) : base(message, inner) { }
    }
    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message, System.Exception inner) : base(message, inner) { }
    }

    /// <summary>A path on the host's file system (the device's storage lives under its data folder).</summary>
    public class File : Java.Lang.Object
    {
        public File(string pathname) { Path = Normalize(pathname); }
        public File(string parent, string child) { Path = Join(parent, child); }
        public File(File parent, string child) { Path = Join(parent?.Path, child); }

        static string Normalize(string p) => p.Length > 1 ? p.TrimEnd('/') : p;
        static string Join(string parent, string child)
        {
            if (string.IsNullOrEmpty(parent)) return Normalize(child);
            return Normalize(parent.TrimEnd('/') + "/" + child.TrimStart('/'));
        }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public bool IsDirectory => Directory.Exists(Path);
        public bool IsFile => System.IO.File.Exists(Path);
        public bool Exists() => IsDirectory || IsFile;
        public bool Mkdirs()
        {
            if (Exists()) return false;
            Directory.CreateDirectory(Path); return true;
        }
        public override string ToString() => Path;
    }

    public abstract class OutputStream : Java.Lang.Object
    {
        public abstract void Write(byte[] buffer, int offset, int count);
        public virtual void Flush() { }
        public virtual void Close() { }
    }

    /// <summary>Writes straight through to the file, as Java's unbuffered FileOutputStream does.</summary>
    public class FileOutputStream : OutputStream
    {
        readonly FileStream stream;
        public FileOutputStream(File file) : this(file.Path) { }
        public FileOutputStream(string path)
        {
            try { stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete, 1); }
            catch (Exception e) when (e is DirectoryNotFoundException || e is UnauthorizedAccessException)
            { throw new FileNotFoundException(path + ": " + e.Message, e); }
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            try { stream.Write(buffer, offset, count); stream.Flush(); }
            catch (ObjectDisposedException e) { throw new IOException("Stream Closed", e); }
        }
        public override void Flush() { try { stream.Flush(); } catch (ObjectDisposedException e) { throw new IOException("Stream Closed", e); } }
        public override void Close() => stream.Dispose();
        public override void Dispose() => stream.Dispose();
    }
}

namespace Java.Util.Regex
{
    /// <summary>A compiled regular expression; Java's syntax as far as .NET's agrees with it.</summary>
    public sealed class Pattern : Java.Lang.Object
    {
        readonly System.Text.RegularExpressions.Regex regex;
        Pattern(string pattern) { regex = new System.Text.RegularExpressions.Regex(pattern, RegexOptions.CultureInvariant); }
        public static Pattern Compile(string pattern) => new Pattern(pattern);
        public Matcher Matcher(string input) => new Matcher(regex, input ?? "");
    }

    public sealed class Matcher : Java.Lang.Object
    {
        readonly System.Text.RegularExpressions.Regex regex;
        readonly string input;
        internal Matcher(System.Text.RegularExpressions.Regex regex, string input) { this.regex = regex; this.input = input; }
        /// <summary>True when the whole input matches.</summary>
        public bool Matches() => new System.Text.RegularExpressions.Regex("^(?:" + regex + ")$", regex.Options).IsMatch(input);
    }
}
