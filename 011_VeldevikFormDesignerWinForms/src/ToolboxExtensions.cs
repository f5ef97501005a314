using System.Collections.Generic;

namespace Veldevik.FormDesigner.WinForms;

// Internal

internal static class ToolboxExtensions
{
    /// <summary>
    /// Returns false and leaves the dictionary unchanged when oldKey is absent; if newKey already
    /// exists, its value is overwritten.
    /// </summary>
    public static bool ChangeKey<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey oldKey, TKey newKey)
    {
        // Check if the old key exists

        if (!dict.TryGetValue(oldKey, out TValue value))

        {
            return false;
        }

        // Remove the old key

        dict.Remove(oldKey);

        // Add the new key and associate it with the old value

        dict[newKey] = value;

        return true;
    }
}
