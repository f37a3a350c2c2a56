/*
 * Times and logs method calls through MethodDecorator.Fody hooks: Init records the decorated
 * method and whether it returns a Task, OnEntry starts a stopwatch, and OnExit logs the name,
 * elapsed milliseconds and thread id for synchronous methods. For methods returning a Task,
 * logging is deferred to a continuation attached in OnTaskContinuation, so the time covers the
 * whole asynchronous run. Exceptions go through RLog.Error with the same name, time and thread
 * details. The derived attributes share this state and add entry or stack logging before the
 * stopwatch starts.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Jalsavo.SeltaVex.Logger;

namespace AppearanceElementsApp.Base.Aspects
{
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Module | AttributeTargets.Assembly, Inherited = true)]
    internal class LogAttribute : Attribute, MethodDecorator.Fody.Interfaces.IMethodDecorator
    {
        protected Stopwatch? Stopwatch { get; set; }

        protected MethodBase? Method { get; set; }

        protected bool IsAsync { get; set; }

        public void Init(object? instance, MethodBase? method, object?[]? args)
        {
            Method = method;
            // Task<T> also counts as async here, but ValueTask does not. Constructors are not
            // MethodInfo, so they fall back to void and are treated as synchronous.
            IsAsync = typeof(Task).IsAssignableFrom((method as MethodInfo)?.ReturnType ?? typeof(void));
        }

        public void OnEntry()
        {
            Stopwatch = Stopwatch.StartNew();
        }

        public void OnExit()
        {
            // For an async method, OnExit runs when the Task is returned, before its work ends, so
            // logging here would understate the time.
            if (!IsAsync)
            {
                LogMethodExecution();
            }
        }

        public void OnException(Exception exception)
        {
            LogException(exception);
        }

        private void LogMethodExecution()
        {
            // Produces "DeclaringType.Method", or "UnknownMethod" when the method or its declaring
            // type is null.
            var methodName = Method?.DeclaringType != null ? Method?.DeclaringType.Name + "." + Method.Name : "UnknownMethod";
            // If OnEntry never ran, Stopwatch is null and the message shows an empty time rather
            // than failing.
            Stopwatch?.Stop();

            RLog.Info($"{methodName} ({Stopwatch?.Elapsed.TotalMilliseconds}ms, {Environment.CurrentManagedThreadId})");
        }

        private void LogException(Exception exception)
        {
            var methodName = Method?.DeclaringType != null ? Method?.DeclaringType.Name + "." + Method.Name : "UnknownMethod";
            Stopwatch?.Stop();

            // Structured template arguments; elapsed time falls back to 0 when no stopwatch was
            // started.
            RLog.Error(exception, "Exception {MethodName} ({ElapsedMs}ms, {ThreadId}): {Message}",
                methodName, Stopwatch?.Elapsed.TotalMilliseconds ?? 0, Environment.CurrentManagedThreadId, exception.Message);
        }

        public void OnTaskContinuation(Task task)
        {
            if (task == null)
            {
                return;
            }

            // ExecuteSynchronously runs the log on the thread that completes the task, so the
            // logged thread id is that thread's, not the caller's.
            task.ContinueWith(t =>
            {
                if (t is { IsFaulted: true, Exception: not null })
                {
                    // A faulted task holds an AggregateException; its first inner exception is
                    // logged when present.
                    LogException(t.Exception.InnerException ?? t.Exception);
                }
                else
                {
                    LogMethodExecution();
                }
            }, TaskContinuationOptions.ExecuteSynchronously);
        }
    }

    /// <summary>
    /// Adds no behaviour; it logs exactly as LogAttribute does, under a separate attribute name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Module | AttributeTargets.Assembly, Inherited = true)]
    internal class LogCommandAttribute : LogAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Module | AttributeTargets.Assembly, Inherited = true)]
    internal class LogDetailedAttribute : LogAttribute
    {
        /// <summary>
        /// Declared with new, so it hides the non-virtual base OnEntry instead of overriding it; it
        /// logs an "Entering" line and then starts timing.
        /// </summary>
        public new void OnEntry()
        {
            var methodName = Method?.DeclaringType != null ? Method?.DeclaringType.Name + "." + Method.Name : "UnknownMethod";
            RLog.Info($"{methodName}: Entering");
            Stopwatch = Stopwatch.StartNew();
        }
    }

    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Module | AttributeTargets.Assembly, Inherited = true)]
    internal class LogStacktraceAttribute : LogAttribute
    {
        /// <summary>
        /// Declared with new like the detailed variant; it writes one log line per frame of the
        /// current call stack and then starts timing.
        /// </summary>
        public new void OnEntry()
        {
            var stackTrace = new StackTrace();
            RLog.Info("Stack trace:");
            foreach (var frame in stackTrace.GetFrames())
            {
                var method = frame.GetMethod();
                RLog.Info($"Method: {method?.Name}, Type: {method?.DeclaringType}");
            }
            Stopwatch = Stopwatch.StartNew();
        }
    }
}
