// Stand-in for the Java bindings of Mono.Android (Java.Lang, Java.Util): the Java types the Android
// head uses, as plain .NET objects.
using System;

namespace Java.Lang
{
    /// <summary>Base of every bound Java object; Dispose only drops the managed peer.</summary>
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    /// <summary>A Java class object; here it names the .NET type of an activity, service or receiver.</summary>
    public sealed class Class : Object
    {
        Class(Type type) { Type = type; }

        public Type Type { get; }
        public string Name => Type.FullName;

        public static Class FromType(Type type) => new Class(type);
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message) { }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public Locale(string language) : this(language, "") { }

        public Locale(string language, string country)
        {
            Language = (language ?? "").ToLowerInvariant();
            Country = (country ?? "").ToUpperInvariant();
        }

        public string Language { get; }
        public string Country { get; }

        /// <summary>The process-wide default; the phone starts it at en_US.</summary>
        public static Locale Default { get; set; } = new Locale("en", "US");

        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
    }
}

namespace Java.Util.Concurrent
{
    // The head imports this namespace.
    public enum TimeUnit { Milliseconds, Seconds, Minutes, Hours, Days }
}
