/*
 * Wraps the Azure Storage exponential retry policy and delegates every retry decision to it,
 * logging the failed request's exception and the retry count when a retry is granted. The storage
 * client calls CreateInstance to get a fresh copy with the same backoff and attempt limit.
 */
using Microsoft.WindowsAzure.Storage.Blob;
using CalmeLix;
using System;

namespace TalreTix
{
    class LoggingRetryPolicy : Microsoft.WindowsAzure.Storage.RetryPolicies.IExtendedRetryPolicy
    {
        /// <summary>
        /// Each instance builds its own inner policy in the constructor, so copies made by
        /// CreateInstance share no inner policy.
        /// </summary>
        private Microsoft.WindowsAzure.Storage.RetryPolicies.ExponentialRetry innerRetryPolicy;
        private TimeSpan deltaBackoff;
        private int maximumAttempts;

        public LoggingRetryPolicy(TimeSpan deltaBackoff, int maxAttempts)
        {
            this.deltaBackoff = deltaBackoff;
            this.maximumAttempts = maxAttempts;
            this.innerRetryPolicy = new Microsoft.WindowsAzure.Storage.RetryPolicies.ExponentialRetry(deltaBackoff, maxAttempts);
        }

        public bool ShouldRetry(int currentRetryCount, int statusCode, Exception lastException, out TimeSpan retryInterval, Microsoft.WindowsAzure.Storage.OperationContext operationContext)
        {
            return this.innerRetryPolicy.ShouldRetry(currentRetryCount, statusCode, lastException, out retryInterval, operationContext);
        }

        public Microsoft.WindowsAzure.Storage.RetryPolicies.RetryInfo Evaluate(Microsoft.WindowsAzure.Storage.RetryPolicies.RetryContext retryContext, Microsoft.WindowsAzure.Storage.OperationContext operationContext)
        {
            Exception ex = retryContext.LastRequestResult.Exception;
            // Logging happens before delegation, so the failure is recorded even when no retry
            // follows.
            if (ex != null)
            {
                MSAzureAccount.ExceptionDump("LoggingRetryPolicy.Evaluate", ex);
                Functions.DebugLog("-------------", "CatchException type");
                Functions.DebugLog(ex.GetType().ToString(), "CatchException type");
            }

            var result = this.innerRetryPolicy.Evaluate(retryContext, operationContext);

            // A null result from the inner policy means no further retry, so only a granted retry
            // is logged.
            if (result != null)
            {
                Functions.DebugLog(string.Format("Should Retry: CurrentRetryCount={0}", retryContext.CurrentRetryCount), "");
            }

            return result;
        }

        public Microsoft.WindowsAzure.Storage.RetryPolicies.IRetryPolicy CreateInstance()
        {
            return new LoggingRetryPolicy(this.deltaBackoff, this.maximumAttempts);
        }
    }
}
