// Stand-in for Mono.Android's Java.Lang, Java.Util, Java.Net and Android.Runtime: the Java base types the app's code names.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public virtual void Dispose() { }
        public static implicit operator Object(string s) => s == null ? null : new String(s);
    }

    public interface ICharSequence { }

    public sealed class String : Object, ICharSequence
    {
        readonly string s;
        public String(string s) { this.s = s; }
        public override string ToString() => s;
    }

    public sealed class Void : Object { }

    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class IllegalArgumentException : Exception
    {
        public IllegalArgumentException(string message) : base(message) { }
    }

    public static class JavaSystem
    {
        public static void Exit(int status) => Android.Device.Device.Current.End(status);
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public Locale(string language) { Language = language; }
        public string Language { get; }
        public static Locale English { get; } = new Locale("en");
        public static Locale Default { get; set; } = English;
        public override string ToString() => Language;
    }
}

namespace Java.Net
{
    public class URL : Java.Lang.Object { }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}
