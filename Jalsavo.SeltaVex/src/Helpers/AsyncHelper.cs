namespace Jalsavo.SeltaVex.Helpers;

public static class AsyncHelper
{
    public static void RunAndForget(this Task task)
    {
        task.ConfigureAwait(false);
    }

    // WaitForCondition
    // Returns false if the condition is met, true if the timeout is reached
    public static async Task<bool> WaitForCondition(Func<bool> condition, TimeSpan checkInterval, TimeSpan timeout)
    {
        DateTime startTime = DateTime.UtcNow;
        
        while (DateTime.UtcNow - startTime < timeout)
        {
            if (condition())
            {
                return false;
            }
            
            await Task.Delay(checkInterval);
        }
        
        return true;
    }

    /// <summary>
    /// Runs a synchronous method on a new thread and returns a Task.
    /// </summary>
    /// <param name="action">The action to run on a new thread.</param>
    /// <returns>A Task representing the operation.</returns>
    public static Task RunInThread(Action action)
    {
        var tcs = new TaskCompletionSource<object>();

        var thread = new Thread(() =>
        {
            try
            {
                action();
                tcs.SetResult(null);
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
        });

        thread.Start();
        return tcs.Task;
    }

    /// <summary>
    /// Runs an asynchronous method on a new thread and returns a Task with a result.
    /// </summary>
    /// <typeparam name="T">The return type of the method.</typeparam>
    /// <param name="func">The asynchronous method to run on a new thread.</param>
    /// <returns>A Task representing the operation with the result.</returns>
    public static Task<T> RunInThread<T>(Func<Task<T>> func) => RunInThread(func, false);

    /// <summary>
    /// Runs an asynchronous method on a new thread and returns a Task with a result.
    /// </summary>
    /// <typeparam name="T">The return type of the method.</typeparam>
    /// <param name="func">The asynchronous method to run on a new thread.</param>
    /// <param name="isBackground">Whether the thread is a background thread, which does not keep the process alive.</param>
    /// <returns>A Task representing the operation with the result.</returns>
    public static Task<T> RunInThread<T>(Func<Task<T>> func, bool isBackground)
    {
        var tcs = new TaskCompletionSource<T>();

        var thread = new Thread(async () =>
        {
            try
            {
                var result = await func();
                tcs.SetResult(result);
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
        })
        {
            IsBackground = isBackground
        };

        thread.Start();
        return tcs.Task;
    }

    /// <summary>
    /// Runs a synchronous method on a new thread and returns a Task with a result.
    /// </summary>
    /// <typeparam name="T">The return type of the method.</typeparam>
    /// <param name="func">The method to run on a new thread which returns a result.</param>
    /// <returns>A Task representing the operation with the result.</returns>
    public static Task<T> RunInThread<T>(Func<T> func)
    {
        var tcs = new TaskCompletionSource<T>();

        var thread = new Thread(() =>
        {
            try
            {
                var result = func();
                tcs.SetResult(result);
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
        });

        thread.Start();
        return tcs.Task;
    }

    /// <summary>
    /// Runs an asynchronous method on a new thread and returns a Task.
    /// </summary>
    /// <param name="func">The asynchronous method to run on a new thread.</param>
    /// <returns>A Task representing the operation.</returns>
    public static Task RunInThread(Func<Task> func)
    {
        var tcs = new TaskCompletionSource();

        var thread = new Thread(async () =>
        {
            try
            {
                await func();
                tcs.SetResult();
            }
            catch (Exception ex)
            {
                tcs.SetException(ex);
            }
        });

        thread.Start();
        return tcs.Task;
    }
}
