/*
 * Runs a delegate on a newly created thread set to the single-threaded apartment and returns a
 * Task that completes with the delegate's return value or faults with the exception it threw. Both
 * overloads follow the same steps, and no scheduler or thread pool is involved.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ProcessAgent
{
    public static class STATask
    {
        public static Task<TResult> Run<TResult>(Func<TResult> function)
        {
            var tcs = new TaskCompletionSource<TResult>();
            var thread = new Thread(() =>
            {
                try
                {
                    tcs.SetResult(function.Invoke());
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });

            // The apartment state has to be set before Start. The thread stays a foreground
            // thread, so a delegate that never returns keeps the process alive.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return tcs.Task;
        }

        public static Task Run(Action action)
        {
            var tcs = new TaskCompletionSource<object>();
            var thread = new Thread(() =>
            {
                try
                {
                    action.Invoke();
                    // The non-generic Task is backed by an object source, so completion is
                    // signalled with a null result.
                    tcs.SetResult(null);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return tcs.Task;
        }
    }
}
