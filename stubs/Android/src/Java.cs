// Stand-in for the Java class library as Xamarin.Android binds it (Java.Lang, Java.IO, Java.Nio,
// Java.Util, Java.Text, Java.Net, Java.Security, Java.Interop) and for Android.Runtime: boxed values
// compare by value like Java's equals, and Java.IO.File works on the real file system.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    [AttributeUsage(AttributeTargets.All)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class JavaList<T> : Java.Lang.Object, IList<T>
    {
        readonly List<T> items = new List<T>();

        public JavaList() { }

        public JavaList(IEnumerable<T> items)
        {
            this.items.AddRange(items);
        }

        public int Size() => items.Count;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public int Count => items.Count;
        public bool IsReadOnly => false;
        public void Add(T item) => items.Add(item);
        public void Clear() => items.Clear();
        public bool Contains(T item) => items.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
        public int IndexOf(T item) => items.IndexOf(item);
        public void Insert(int index, T item) => items.Insert(index, item);
        public bool Remove(T item) => items.Remove(item);
        public void RemoveAt(int index) => items.RemoveAt(index);
    }
}

namespace Java.Interop
{
    public static class JavaObjectExtensions
    {
        /// <summary>
        /// A plain as-cast: an instance of another type gives null, where Xamarin's JavaCast throws
        /// InvalidCastException.
        /// </summary>
        public static T JavaCast<T>(this Android.Runtime.IJavaObject instance) where T : class => instance as T;
    }
}

namespace Java.Lang
{
    public interface ICharSequence : IEnumerable<char>
    {
        int Length();
        char CharAt(int index);
        string ToString();
    }

    public interface IRunnable
    {
        void Run();
    }

    public class Object : Android.Runtime.IJavaObject
    {
        internal object boxed;

        public Object() { }

        /// <summary>
        /// Handle and ownership are ignored.
        /// </summary>
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }

        internal static Object Box(object value) => value == null ? null : value as Object ?? (value is string s ? new String(s) : new Object { boxed = value });

        internal static object Unbox(Object value) => value == null ? null : value.boxed ?? value;

        /// <summary>
        /// Always zero here; in Xamarin.Android this is the object's JNI reference.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;

        public Class Class => Class.FromType(GetType());

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing) { }

        public override bool Equals(object obj)
        {
            if (boxed == null)
                return base.Equals(obj);
            return obj is Object o && Equals(boxed, o.boxed);
        }

        public override int GetHashCode() => boxed?.GetHashCode() ?? base.GetHashCode();

        public override string ToString() => boxed is bool b ? (b ? "true" : "false") : boxed?.ToString() ?? GetType().FullName + "@" + base.GetHashCode().ToString("x");

        public static implicit operator Object(int value) => Box(value);
        public static implicit operator Object(bool value) => Box(value);
        public static implicit operator Object(string value) => Box(value);
        public static explicit operator int(Object value) => Convert.ToInt32(value.boxed);
        public static explicit operator bool(Object value) => (bool)value.boxed;
        public static explicit operator string(Object value) => value?.ToString();
    }

    public sealed class String : Object, ICharSequence
    {
        public String(string value)
        {
            boxed = value ?? "";
        }

        public int Length() => ((string)boxed).Length;
        public char CharAt(int index) => ((string)boxed)[index];
        public IEnumerator<char> GetEnumerator() => ((string)boxed).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Class : Object
    {
        internal readonly Type type;

        Class(Type type)
        {
            this.type = type;
        }

        public static Class FromType(Type type) => new Class(type);
        public string Name => type.FullName;
        public string SimpleName => type.Name;
    }

    public class Throwable : System.Exception
    {
        public Throwable() { }

        public Throwable(string message) : base(message) { }

        public Throwable(string message, System.Exception inner) : base(message, inner) { }

        public static Throwable FromException(System.Exception e) => e as Throwable ?? new Throwable(e.Message, e);

        public override string StackTrace => InnerException?.StackTrace ?? base.StackTrace;
    }

    public class Exception : Throwable
    {
        public Exception() { }

        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }

    public class Runnable : Object, IRunnable
    {
        readonly Action action;

        public Runnable(Action handler)
        {
            action = handler;
        }

        public void Run() => action();
    }

    public class Thread : Object
    {
        public interface IUncaughtExceptionHandler
        {
            void UncaughtException(Thread thread, Throwable ex);
        }

        readonly System.Threading.Thread thread;

        Thread(System.Threading.Thread thread)
        {
            this.thread = thread;
        }

        public static IUncaughtExceptionHandler DefaultUncaughtExceptionHandler { get; set; }

        /// <summary>
        /// A new wrapper on each call, so two calls give objects that are not reference-equal,
        /// unlike Java's currentThread.
        /// </summary>
        public static Thread CurrentThread() => new Thread(System.Threading.Thread.CurrentThread);

        public string Name => thread.Name ?? (StandIn.Platform.Ui != null && StandIn.Platform.Ui.IsCurrent ? "main" : "Thread-" + thread.ManagedThreadId);
    }
}

namespace Java.IO
{
    public interface IFilenameFilter
    {
        bool Accept(File dir, string filename);
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message) { }
    }

    /// <summary>A path on the real file system; Android paths (/sdcard...) are mapped into the device folder.</summary>
    public class File : Java.Lang.Object
    {
        readonly string path;

        public File(string pathname)
        {
            path = StandIn.Platform.MapPath(pathname);
        }

        public File(File parent, string child) : this(System.IO.Path.Combine(parent.path, child)) { }

        public File(string parent, string child) : this(System.IO.Path.Combine(StandIn.Platform.MapPath(parent), child)) { }

        public string Path => path;
        public string AbsolutePath => System.IO.Path.GetFullPath(path);
        public string Name => System.IO.Path.GetFileName(path.TrimEnd('/'));
        public string Parent => System.IO.Path.GetDirectoryName(AbsolutePath);
        public bool IsDirectory => System.IO.Directory.Exists(path);
        public bool IsFile => System.IO.File.Exists(path);
        public bool Exists() => IsFile || IsDirectory;
        public long Length() => IsFile ? new System.IO.FileInfo(path).Length : 0;

        public long LastModified() => Exists() ? new DateTimeOffset(System.IO.File.GetLastWriteTimeUtc(path)).ToUnixTimeMilliseconds() : 0;

        public bool Mkdirs()
        {
            if (Exists())
                return false;
            System.IO.Directory.CreateDirectory(path);
            return true;
        }

        public bool Delete()
        {
            if (IsFile)
                System.IO.File.Delete(path);
            else if (IsDirectory && !System.IO.Directory.EnumerateFileSystemEntries(path).Any())
                System.IO.Directory.Delete(path);
            else
                return false;
            return true;
        }

        public File[] ListFiles() => ListFiles(null);

        public File[] ListFiles(IFilenameFilter filter)
        {
            if (!IsDirectory)
                return null;
            return System.IO.Directory.GetFileSystemEntries(path)
                .Where(p => filter == null || filter.Accept(this, System.IO.Path.GetFileName(p)))
                .Select(p => new File(p)).ToArray();
        }

        public override string ToString() => path;
        public override bool Equals(object obj) => obj is File f && f.AbsolutePath == AbsolutePath;
        public override int GetHashCode() => AbsolutePath.GetHashCode();
    }

    public class FileInputStream : Java.Lang.Object
    {
        internal readonly System.IO.FileStream stream;

        public FileInputStream(File file)
        {
            stream = System.IO.File.OpenRead(file.Path);
        }

        public Java.Nio.Channels.FileChannel Channel => new Java.Nio.Channels.FileChannel(stream);
        public void Close() => stream.Dispose();
    }

    public class FileOutputStream : Java.Lang.Object
    {
        internal readonly System.IO.FileStream stream;

        public FileOutputStream(File file)
        {
            stream = System.IO.File.Create(file.Path);
        }

        public Java.Nio.Channels.FileChannel Channel => new Java.Nio.Channels.FileChannel(stream);
        public void Close() => stream.Dispose();
    }
}

namespace Java.Nio.Channels
{
    public class FileChannel : Java.Lang.Object
    {
        readonly System.IO.FileStream stream;

        internal FileChannel(System.IO.FileStream stream)
        {
            this.stream = stream;
        }

        public long Size() => stream.Length;

        public long TransferTo(long position, long count, FileChannel target)
        {
            // Moves this stream's position, where Java's transferTo leaves the source channel's
            // position unchanged.
            stream.Position = position;
            var buffer = new byte[count];
            int read = stream.Read(buffer, 0, (int)count);
            target.stream.Write(buffer, 0, read);
            target.stream.Flush();
            return read;
        }

        public void Close() => stream.Dispose();
    }
}

// The app imports these four namespaces without using them; each holds one real type so the
// imports resolve.
namespace Java.Util
{
    public class UUID : Java.Lang.Object { }
}

namespace Java.Text
{
    public class SimpleDateFormat : Java.Lang.Object { }
}

namespace Java.Net
{
    public class URLEncoder : Java.Lang.Object { }
}

namespace Java.Security
{
    public class MessageDigest : Java.Lang.Object { }
}
