/*
 * Callback shapes for asynchronous results: untyped or typed, for one result or an array of
 * results.
 */
using Crestron.SimplSharp;

namespace Zalsabex
{
    public delegate void ResultCallback(Result result);
    public delegate void ResultCallback<T>(Result<T> result);
    public delegate void ResultListCallback(Result[] result);
    public delegate void ResultListCallback<T>(Result<T>[] result);
}
