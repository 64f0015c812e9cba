// Stand-in for the Java.Lang and Java.Interop types of Mono.Android that the app's Android code
// calls.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object()
        {
        }

        protected Object(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>The int a Java object stands for; only objects that carry one convert.</summary>
        public static explicit operator int(Object value) =>
            value is IIntValue intValue ? intValue.IntValue : throw new InvalidCastException();
    }

    public interface IIntValue
    {
        int IntValue { get; }
    }

    public interface ICharSequence
    {
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;

        public String(string value)
        {
            this.value = value;
        }

        public override string ToString() => value;
    }

    public class IllegalStateException : Exception
    {
        public IllegalStateException(string message) : base(message)
        {
        }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ExportAttribute : Attribute
    {
    }
}
