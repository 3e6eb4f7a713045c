// Stand-in for Android: the Java.Lang, Java.Util and Java.Interop types that the app uses.
using System;

namespace Java.Lang
{
    public interface ICharSequence
    {
        string ToString();
    }

    public class Object : IDisposable
    {
        public IntPtr Handle => IntPtr.Zero;

        public virtual void Dispose()
        {
        }

        public static implicit operator Object(string value) => value == null ? null : new String(value);

        public static explicit operator string(Object value) => value?.ToString();
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value;
        }

        public override string ToString() => _value;
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        private readonly Guid _value;

        private UUID(Guid value)
        {
            _value = value;
        }

        public static UUID FromString(string text) => new UUID(Guid.Parse(text));

        public override bool Equals(object obj) => obj is UUID other && other._value == _value;

        public override int GetHashCode() => _value.GetHashCode();

        public override string ToString() => _value.ToString();
    }
}

namespace Java.Interop
{
    public static class JniEnvironment
    {
    }
}
