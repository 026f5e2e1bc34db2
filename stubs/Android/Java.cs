// Stand-in for Mono.Android's Java.Lang and Java.IO types: only what the app calls.
using System;

namespace Java.Lang
{
    /// <summary>Base of the host's objects; a string converts to it, as the bound SQL arguments need.</summary>
    public class Object : IDisposable
    {
        internal readonly object Value;

        public Object() { }
        internal Object(object value) { Value = value; }

        public static implicit operator Object(string value) => new Object(value);

        public override string ToString() => Value?.ToString() ?? base.ToString();

        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }
    }
}

namespace Java.IO
{
    /// <summary>An open file of the app's assets.</summary>
    public class FileDescriptor : Java.Lang.Object
    {
        internal readonly string Path;
        internal FileDescriptor(string path) { Path = path; }
    }
}
