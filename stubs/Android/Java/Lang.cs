// Stand-in for Mono.Android's Java.Lang binding: Object, Throwable, Exception, ICharSequence, String, Integer.
using System;

namespace Java.Lang
{
    /// <summary>Base of every bound Java object.</summary>
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This stub releases nothing here, whereas on a device disposing drops the object's handle
        /// to its Java peer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public static implicit operator Object(string value)
        {
            return value == null ? null : new String(value);
        }

        public static explicit operator int(Object value)
        {
            return ((Integer)value).IntValue();
        }
    }

    public interface ICharSequence
    {
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;

        public String(string value)
        {
            this.value = value ?? "";
        }

        public override string ToString()
        {
            return value;
        }
    }

    public sealed class Integer : Object
    {
        readonly int value;

        public Integer(int value)
        {
            this.value = value;
        }

        public static Integer ValueOf(int i)
        {
            return new Integer(i);
        }

        public int IntValue()
        {
            return value;
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception(string message) : base(message)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }
}
