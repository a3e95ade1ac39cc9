/*
 * Queues delegates of zero to four arguments on the .NET thread pool. Each overload packs the
 * action and its arguments into the pool's single state object, then unpacks and casts them on the
 * worker thread before invoking. The calls return at once and give no completion signal or result.
 * An exception thrown by the action surfaces on a pool thread, not at the caller.
 */
using System;
using System.Threading;

namespace Mivinex.Threading
{
    public class ThreadPoolHelper
    {
        public static void QueueUserWorkItem(Action action)
        {
            // The action travels as the state argument rather than being captured by the lambda.
            ThreadPool.QueueUserWorkItem(state =>
            {
                Action act = (Action)state;
                act();
            }, action);
        }

        public static void QueueUserWorkItem<T>(Action<T> action, T param)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                // Slot 0 holds the action and later slots hold the arguments, in the same order as
                // the array built below, so these indexes must match it.
                object[] arr = (object[])state;
                Action<T> act = (Action<T>)arr[0];
                T p = (T)arr[1];
                act(p);
            }, new object[] { action, param });
        }

        public static void QueueUserWorkItem<T1, T2>(Action<T1, T2> action, T1 param1, T2 param2)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                // The same layout is used as in the one-argument overload, with one more slot.
                object[] arr = (object[])state;
                Action<T1, T2> act = (Action<T1, T2>)arr[0];
                T1 p1 = (T1)arr[1];
                T2 p2 = (T2)arr[2];
                act(p1, p2);
            }, new object[] { action, param1, param2 });
        }

        public static void QueueUserWorkItem<T1, T2, T3>(Action<T1, T2, T3> action, T1 param1, T2 param2, T3 param3)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                // Slots 1 to 3 carry param1 to param3.
                object[] arr = (object[])state;
                Action<T1, T2, T3> act = (Action<T1, T2, T3>)arr[0];
                T1 p1 = (T1)arr[1];
                T2 p2 = (T2)arr[2];
                T3 p3 = (T3)arr[3];
                act(p1, p2, p3);
            }, new object[] { action, param1, param2, param3 });
        }

        public static void QueueUserWorkItem<T1, T2, T3, T4>(Action<T1, T2, T3, T4> action, T1 param1, T2 param2, T3 param3, T4 param4)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                // Slots 1 to 4 carry param1 to param4, and the array has five elements.
                object[] arr = (object[])state;
                Action<T1, T2, T3, T4> act = (Action<T1, T2, T3, T4>)arr[0];
                T1 p1 = (T1)arr[1];
                T2 p2 = (T2)arr[2];
                T3 p3 = (T3)arr[3];
                T4 p4 = (T4)arr[4];
                act(p1, p2, p3, p4);
            }, new object[] { action, param1, param2, param3, param4 });
        }
    }
}
