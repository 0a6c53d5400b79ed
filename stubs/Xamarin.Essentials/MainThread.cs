// Stand-in for Xamarin.Essentials.MainThread: runs work on the main thread's synchronization context, when the host has one.
using System;
using System.Threading;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        // The process's first thread is the main thread; its context is taken the first time it
        // passes through here with one installed.
        static SynchronizationContext mainContext;

        static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == 1;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
            {
                mainContext = mainContext ?? SynchronizationContext.Current;
                action();
            }
            else if (mainContext != null)
                mainContext.Post(_ => action(), null);
            else
                action();
        }
    }
}
