using System.Collections.Generic;

namespace Veldevik.FormDesigner.WinForms
{
/// <summary>
/// Represents a set of extension methods for toolbox view.
/// </summary>
internal static class ToolboxExtensions
{
    /// <summary>
    /// Changes the value of the key in the specified dictionary.
    /// </summary>
    /// <typeparam name="TKey">Key type.</typeparam>
    /// <typeparam name="TValue">Value type.</typeparam>
    /// <param name="dict">The dictionary in which the value of the key is changed.</param>
    /// <param name="oldKey">Value of the key to replace.</param>
    /// <param name="newKey">New value of the key.</param>
    /// <returns>Returns <c>true</c> if the value of the key was successfully changed.</returns>
    public static bool ChangeKey<TKey, TValue>(
        this IDictionary<TKey, TValue> dict,
        TKey oldKey,
        TKey newKey)
    {
        // If oldKey is absent, the dictionary is left unchanged.
        if (!dict.TryGetValue(oldKey, out TValue value))
        {
            return false;
        }

        dict.Remove(oldKey);
        // The indexer overwrites any value already stored under newKey. When oldKey equals newKey,
        // the entry is removed and put back.
        dict[newKey] = value;
        return true;
    }
}
}
