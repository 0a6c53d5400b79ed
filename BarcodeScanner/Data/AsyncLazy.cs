/*
 * Defers the work until the first await or Start call, then runs the factory once on the thread
 * pool and hands that same task to every awaiter.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace BarcodeScanner.Data
{
    public class AsyncLazy<T>
    {
        readonly Lazy<Task<T>> instance;

        public AsyncLazy(Func<T> factory)
        {
            instance = new Lazy<Task<T>>(() => Task.Run(factory));
        }

        public AsyncLazy(Func<Task<T>> factory)
        {
            instance = new Lazy<Task<T>>(() => Task.Run(factory));
        }

        public TaskAwaiter<T> GetAwaiter()
        {
            return instance.Value.GetAwaiter();
        }

        public void Start()
        {
            _ = instance.Value;
        }
    }
}
