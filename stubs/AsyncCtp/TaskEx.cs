// Stand-in for the Async CTP's TaskEx (AsyncCtpLibrary): the Run overloads the app calls.
using System;
using System.Threading.Tasks;

// The view models call TaskEx without importing System.Threading.Tasks, so it is reachable from
// every namespace here.
public static class TaskEx
{
    public static Task Run(Action action)
    {
        return Task.Run(action);
    }

    public static Task<TResult> Run<TResult>(Func<TResult> function)
    {
        return Task.Run(function);
    }

    /// <summary>Runs an async function on the pool; the task completes when the inner task does.</summary>
    public static Task<TResult> RunEx<TResult>(Func<Task<TResult>> function)
    {
        return Task.Run(function);
    }
}
