// Stand-in for the Java interop types (Java.Lang, Java.Util, Android.Runtime) the app names.
using System;

namespace Java.Lang
{
    public class Class
    {
        readonly Type mType;
        internal Class(Type type) { mType = type; }
        public string SimpleName => mType.Name;
    }

    public class Object
    {
        public Class Class => new Class(GetType());
    }

    public interface ICharSequence { }

    public sealed class String : Object, ICharSequence
    {
        readonly string mValue;
        public String(string value) { mValue = value ?? ""; }
        public override string ToString() => mValue;
    }

    public sealed class StringBuilder : Object, ICharSequence
    {
        readonly System.Text.StringBuilder mBuilder = new System.Text.StringBuilder();
        public StringBuilder Append(string s) { mBuilder.Append(s); return this; }
        public override string ToString() => mBuilder.ToString();
    }

    public class Throwable : Exception
    {
        public Throwable(string message) : base(message) { }
    }
}

namespace Java.Util
{
    public sealed class Locale : Java.Lang.Object
    {
        /// <summary>
        /// One fixed instance that carries no language or country, unlike Java, whose default
        /// locale follows the system setting.
        /// </summary>
        public static Locale Default { get; } = new Locale();
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}
