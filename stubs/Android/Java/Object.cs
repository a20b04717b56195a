// Stands in for the Android platform: the base of Java-side objects and the casts between them.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public virtual void Dispose()
        {
        }
    }
}

namespace Android.Runtime
{
    public interface IJavaObject
    {
    }

    public static class Extensions
    {
        public static T JavaCast<T>(this object instance) where T : class
        {
            return (T)instance;
        }
    }
}

namespace Android.OS
{
    public interface IParcelable
    {
    }
}
