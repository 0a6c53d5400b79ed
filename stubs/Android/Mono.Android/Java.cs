// Stand-in for Mono.Android's Java.Lang, Java.Lang.Reflect, Java.IO and Android.Runtime types the head calls.
using System;
using System.Linq;
using System.Reflection;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
    }

    // The Java name a bound type has; Java.Lang.Class.CanonicalName reads it.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) => Name = name;

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class Extensions
    {
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            return instance == null ? null : (TResult)instance;
        }
    }

    public static class ResourceIdManager
    {
        // The ids of this host are the designer's constants: there are no library ids to renumber.
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Java.Lang
{
    [Android.Runtime.Register("java/lang/Object")]
    public class Object : Android.Runtime.IJavaObject
    {
        public Class Class => new Class(GetType());

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The body is empty in this stub, unlike Mono.Android, where disposing a Java.Lang.Object
        /// releases its reference to the Java peer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message)
        {
        }
    }

    public sealed class Class : Object
    {
        readonly Type type;

        public Class(Type type) => this.type = type;

        public string CanonicalName
        {
            get
            {
                var register = type.GetCustomAttribute<Android.Runtime.RegisterAttribute>(false);
                return register != null ? register.Name.Replace('/', '.').Replace('$', '.') : type.FullName;
            }
        }

        public Reflect.Field[] GetDeclaredFields()
        {
            return type.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                .Where(f => !f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute)))
                .Select(f => new Reflect.Field(f)).ToArray();
        }
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Field : Java.Lang.Object
    {
        readonly FieldInfo info;

        internal Field(FieldInfo info) => this.info = info;

        public Class Type => new Class(info.FieldType);

        public bool Accessible { get; set; }

        public Java.Lang.Object Get(Java.Lang.Object obj)
        {
            // A field that is not accessible throws a plain Java.Lang.Exception whose message
            // starts "IllegalAccessException", unlike Java, which throws an IllegalAccessException
            // type.
            if (!Accessible && !info.IsPublic)
                throw new Java.Lang.Exception("IllegalAccessException: " + info.Name);
            return (Java.Lang.Object)info.GetValue(obj);
        }
    }
}

namespace Java.IO
{
    [Android.Runtime.Register("java/io/File")]
    public class File : Java.Lang.Object
    {
        public File(string pathname) => AbsolutePath = System.IO.Path.GetFullPath(pathname);

        public string AbsolutePath { get; }

        public bool Exists() => System.IO.File.Exists(AbsolutePath) || System.IO.Directory.Exists(AbsolutePath);

        public bool Mkdir()
        {
            if (Exists() || !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(AbsolutePath)))
                return false;
            System.IO.Directory.CreateDirectory(AbsolutePath);
            return true;
        }
    }

    // An open file: the host's assets are plain files.
    public sealed class FileDescriptor : Java.Lang.Object
    {
        internal FileDescriptor(string path) => Path = path;

        internal string Path { get; }
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }
}
