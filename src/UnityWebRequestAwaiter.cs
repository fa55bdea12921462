/*
 * Lets code await a UnityWebRequestAsyncOperation. The GetAwaiter extension wraps the operation in
 * an awaiter that reports isDone and runs the stored continuation when the operation's completed
 * event fires. GetResult returns nothing, so the caller reads results from the request itself
 * after awaiting.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine.Networking;

public class UnityWebRequestAwaiter : INotifyCompletion
{
    private UnityWebRequestAsyncOperation asyncOp;
    private Action continuation;

    public UnityWebRequestAwaiter(UnityWebRequestAsyncOperation asyncOp)
    {
        this.asyncOp = asyncOp;
        // The completion handler is attached at construction, before await supplies a continuation
        // through OnCompleted.
        asyncOp.completed += OnRequestCompleted;
    }

    public bool IsCompleted { get { return asyncOp.isDone; } }

    public void GetResult() { }

    public void OnCompleted(Action continuation)
    {
        this.continuation = continuation;
    }

    private void OnRequestCompleted(UnityEngine.AsyncOperation obj)
    {
        if (continuation != null)
        {
            continuation();
        }
    }
}

public static class UnityWebRequestExtensions
{
    public static UnityWebRequestAwaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOp)
    {
        return new UnityWebRequestAwaiter(asyncOp);
    }
}
