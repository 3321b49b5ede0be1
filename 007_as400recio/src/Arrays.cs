/*
 * Helpers for arrays of objects: one fills a new array with a fresh default instance in every
 * slot, the other disposes each element that implements IDisposable.
 */
namespace as400recio {
using System;

internal static class Arrays {
    // Ex: T[] someVariable = Arrays.InitializeWithDefaultInstances<T>([someValue]);
    public static T[] InitializeWithDefaultInstances<T>(int length) where T : new () {
        T[] returnValue = new T[length];
        for (int i = 0; i < length; i++) {
            returnValue[i] = new T();
        }

        return returnValue;
    }

    // Ex: Arrays.DeleteArray<T>([someArray]);
    public static void DeleteArray<T> (T[] array) {
        foreach (var item in array) {
            // Null elements and elements that are not disposable are skipped by the
            // null-conditional call.
            var disposable = item as IDisposable;
            disposable?.Dispose();
        }
    }
}
}
