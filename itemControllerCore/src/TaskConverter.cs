/*
 * Wraps synchronous delegates as thread-pool tasks through Task.Run. The async variants await that
 * task with ConfigureAwait(false), so their completion does not resume on the caller's
 * synchronization context. Exceptions from the delegate surface when the returned task is awaited.
 */
using System;
using System.Threading.Tasks;

namespace item.ControllerCore
{
    public static class TaskConverter
    {
        public static Task ToTask(Action action)
        {
            return Task.Run(action);
        }

        public static Task<T> ToTask<T>(Func<T> function)
        {
            return Task.Run(function);
        }

        public static async Task ToTaskAsync(Action action)
        {
            await Task.Run(action).ConfigureAwait(continueOnCapturedContext: false);
        }

        public static async Task<T> ToTaskAsync<T>(Func<T> function)
        {
            return await Task.Run(function).ConfigureAwait(continueOnCapturedContext: false);
        }
    }
}
