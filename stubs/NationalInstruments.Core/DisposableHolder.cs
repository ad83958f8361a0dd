// Stands in for the host framework's NationalInstruments.Core.DisposableHolder: holds a disposable that is disposed
// with the holder unless it was released to the caller.
using System;

namespace NationalInstruments.Core
{
    public static class DisposableHolder
    {
        public static DisposableHolder<T> Create<T>()
            where T : class, IDisposable, new()
        {
            return new DisposableHolder<T>(new T());
        }
    }

    public sealed class DisposableHolder<T> : IDisposable
        where T : class, IDisposable
    {
        public DisposableHolder(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }

        /// <summary>Hands the value to the caller: the holder no longer disposes it.</summary>
        public T Release()
        {
            var value = Value;
            Value = null;
            return value;
        }

        public void Dispose() => Value?.Dispose();
    }
}
