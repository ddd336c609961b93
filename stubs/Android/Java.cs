// Stands in for Mono.Android's Java.Lang, Java.Lang.Reflect, Java.IO, Java.Util and Javax.Net.Ssl:
// the Java base object, the exceptions 001 catches, reflection that finds nothing (there is no Java
// runtime to look into), and streams over .NET files.
using System;
using System.Collections;
using System.Globalization;
using System.IO;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        /// <summary>
        /// The name is the .NET type's full name, not the Java class name that Android gives.
        /// </summary>
        public Class Class => new Class(GetType().FullName);
        /// <summary>There is no Java peer to release.</summary>
        public void Dispose() { }
    }

    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    /// <summary>A Java string, as a web view hands a script's result to its callback.</summary>
    public sealed class String : Object
    {
        readonly string _value;
        public String(string value) { _value = value; }
        public override string ToString() => _value;
    }

    public interface IRunnable
    {
        void Run();
    }

    public static class Math
    {
        public static double Sqrt(double a) => System.Math.Sqrt(a);
    }

    public sealed class Class : Object
    {
        internal Class(string name) { Name = name; }
        public string Name { get; }
        /// <summary>
        /// Lookups never fail here: ForName, GetMethod and GetDeclaredField return objects for any
        /// name, where Java throws ClassNotFoundException, NoSuchMethodException or
        /// NoSuchFieldException.
        /// </summary>
        public static Class ForName(string className) => new Class(className);
        public Reflect.Method GetMethod(string name, params Class[] parameterTypes) => new Reflect.Method();
        public Reflect.Field GetDeclaredField(string name) => new Reflect.Field();
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Field : Java.Lang.Object
    {
        public bool Accessible { get; set; }
        /// <summary>
        /// Reads give null or false without touching the object, and Method.Invoke calls nothing
        /// and gives null.
        /// </summary>
        public Java.Lang.Object Get(Java.Lang.Object obj) => null;
        public bool GetBoolean(Java.Lang.Object obj) => false;
    }

    public sealed class Method : Java.Lang.Object
    {
        public Java.Lang.Object Invoke(Java.Lang.Object receiver, params Java.Lang.Object[] args) => null;
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException() { }
        public FileNotFoundException(string message) : base(message) { }
    }

    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
    }

    /// <summary>The stand-in has no file descriptors; writes to one go to its Stream, which
    /// drops them unless whoever made the descriptor set another.</summary>
    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal Stream Stream { get; set; } = Stream.Null;
    }

    public abstract class InputStream : Java.Lang.Object
    {
        readonly Stream _stream;
        protected InputStream(Stream stream) { _stream = stream; }

        public int Read(byte[] buffer)
        {
            var read = _stream.Read(buffer, 0, buffer.Length);
            return read == 0 ? -1 : read;
        }

        public void Close() => _stream.Dispose();
    }

    public abstract class OutputStream : Java.Lang.Object
    {
        readonly Stream _stream;
        protected OutputStream(Stream stream) { _stream = stream; }
        public void Write(byte[] buffer, int offset, int count) => _stream.Write(buffer, offset, count);
        public void Close() => _stream.Dispose();
    }

    public class FileInputStream : InputStream
    {
        public FileInputStream(File file) : base(Open(file.Path)) { }

        static Stream Open(string path) => System.IO.File.Exists(path)
            ? System.IO.File.OpenRead(path) : throw new FileNotFoundException(path);
    }

    public class FileOutputStream : OutputStream
    {
        public FileOutputStream(FileDescriptor fd) : base(fd.Stream) { }
    }
}

namespace Java.Util
{
    public interface IMap
    {
        ICollection Values();
    }

    public sealed class Locale : Java.Lang.Object
    {
        public Locale(string language) { Language = language; }
        public string Language { get; }

        /// <summary>The machine's UI language, English when it has none.</summary>
        public static Locale Default
        {
            get
            {
                var language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                return new Locale(language.Length < 2 || language == "iv" ? "en" : language);
            }
        }
    }
}

namespace Javax.Net.Ssl
{
    public class SSLHandshakeException : Java.IO.IOException
    {
        public SSLHandshakeException(string message) : base(message) { }
    }

    public class SSLPeerUnverifiedException : Java.IO.IOException
    {
        public SSLPeerUnverifiedException(string message) : base(message) { }
    }
}
