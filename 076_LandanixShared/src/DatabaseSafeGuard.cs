/*
 * Runs database work through shared Polly retry policies that retry only on DbException, wait a
 * fixed delay before each retry and log every failure. A synchronous and an async policy are built
 * from the same settings, and Initialize rebuilds both when those settings change. With the
 * defaults, a failing call runs up to 61 times (one try plus 60 retries, 5 seconds apart, about 5
 * minutes of waiting) before the last DbException reaches the caller.
 */
using System;
using System.Data.Common;
using System.Threading.Tasks;
using log4net;
using Polly;
using Polly.Retry;

namespace Landanix.Shared
{
    public static class DatabaseSafeGuard
    {
        /// <summary>
        /// These fields must stay above the policy properties: static initializers run in textual
        /// order, and the policies read these values when they are built.
        /// </summary>
        private static int _maxRetryAttempts = 60;
        private static TimeSpan _retryDelay = TimeSpan.FromMilliseconds(5000);

        public static RetryPolicy RetryPolicy { get; private set; } = CreateRetryPolicy();
        public static AsyncRetryPolicy AsyncRetryPolicy { get; private set; } = CreateAsyncRetryPolicy();

        public static void Initialize(int maxRetryAttempts, TimeSpan retryDelay)
        {
            // The retry count is fixed into each policy when it is built, so both are recreated;
            // unchanged settings keep the existing instances.
            if (maxRetryAttempts != _maxRetryAttempts || retryDelay != _retryDelay)
            {
                _maxRetryAttempts = maxRetryAttempts;
                _retryDelay = retryDelay;
                RetryPolicy = CreateRetryPolicy();
                AsyncRetryPolicy = CreateAsyncRetryPolicy();
            }
        }

        public static void WaitAndRetry(Action action)
        {
            RetryPolicy.Execute(action);
        }

        public static T WaitAndRetry<T>(Func<T> func)
        {
            return RetryPolicy.Execute(func);
        }

        public static Task WaitAndRetryAsync(Func<Task> action)
        {
            return AsyncRetryPolicy.ExecuteAsync(action);
        }

        public static Task<T> WaitAndRetryAsync<T>(Func<Task<T>> func)
        {
            return AsyncRetryPolicy.ExecuteAsync(func);
        }

        private static PolicyBuilder CreatePolicyBuilder()
        {
            return Policy.Handle<DbException>();
        }

        private static RetryPolicy CreateRetryPolicy()
        {
            return CreatePolicyBuilder().WaitAndRetry(_maxRetryAttempts, GetRetryDelay, OnRetry);
        }

        private static AsyncRetryPolicy CreateAsyncRetryPolicy()
        {
            return CreatePolicyBuilder().WaitAndRetryAsync(_maxRetryAttempts, GetRetryDelay, OnRetry);
        }

        private static TimeSpan GetRetryDelay(int retryAttempt)
        {
            return _retryDelay;
        }

        private static void OnRetry(Exception exception, TimeSpan delay, int retryAttempt, Context context)
        {
            LogManager.GetLogger(typeof(DatabaseSafeGuard))?.Error(
                string.Format("Database operation failed with SqlException. Attempt {0} of {1}.", retryAttempt, _maxRetryAttempts),
                exception);
        }
    }
}
