/*
 * Helpers for running async delegates from synchronous code. RunSync blocks the caller until the
 * delegate finishes, and RunAsync starts it on the thread pool without waiting. WaitForTruth polls
 * a condition until it holds or a timeout passes. RunAsyncTest awaits a task and reports success
 * as a bool, logging any exception through the shared NLog logger.
 */
using NLog;
using System;
using System.Threading.Tasks;

namespace AdvanceGuardCommon.Extensions
{
    public static class TaskExtensions
    {
        private static readonly NLog.Logger Log = LogManager.GetCurrentClassLogger();

        public static void RunSync(Func<Task> func)
        {
            // The delegate runs inside Task.Run, so its awaits resume on thread-pool threads
            // rather than on the blocked caller's context; a failure surfaces as an
            // AggregateException from Wait.
            Task.Run(async () => await func()).Wait();
        }

        public static T RunSync<T>(Func<Task<T>> func)
        {
            return Task.Run(async () => await func()).Result;
        }

        public static void RunAsync(Func<Task> func)
        {
            // The started task is discarded, so the caller neither waits for func nor sees its
            // exceptions.
            Task.Run(async () => await func());
        }

        public static void RunAsync<T>(Func<Task<T>> func)
        {
            Task.Run(async () => await func());
        }

        public static void RunAsync<T>(Func<T, Task> func, T arg)
        {
            Task.Run(async () => await func(arg));
        }

        public static void RunAsync<T, P>(Func<P, Task<T>> func, P arg)
        {
            Task.Run(async () => await func(arg));
        }

        public static async Task<bool> WaitForTruth(Func<bool> func, TimeSpan timeout)
        {
            bool found = false;
            var now = DateTime.Now;
            // poll at 200 ms intervals until func returns true or the timeout passes
            do
            {
                // The delay comes before each check, so func is first called after 200 ms and at
                // least once even with a zero timeout; a one-second timeout allows about five
                // calls.
                await Task.Delay(TimeSpan.FromMilliseconds(200));
                found = func();
              
            }while (!found && (now.AddMilliseconds(timeout.TotalMilliseconds) > DateTime.Now) );
            return found;
        }

        public static void RunAsync(this Task me)
        {

        }

        /// <summary>
        /// Diagnostics call that awaits the task and reports whether it ran to completion.
        /// </summary>
        public static async Task<bool> RunAsyncTest(this Task me)
        {
            var success = false;
            try
            {
                // Awaiting a faulted or canceled task throws, so those cases reach the catch and
                // return false.
                await me;
                success = me.Status == TaskStatus.RanToCompletion;
            }
            catch(Exception e)
            {
                Log.Debug($"{me.Status}: Threw while running an async task. {e.Message}");
            }
            return success;
        }
    }
}
