namespace Veldevik.Common
{
    using System;

    /// <summary>
    /// Steps taken on a <see cref="Result"/> depending on its outcome.
    /// </summary>
    public static class ResultExtensions
    {
        /// <summary>
        /// Calls <paramref name="action"/> with the result when it is a failure; returns the result.
        /// </summary>
        public static Result OnFailure(this Result result, Action<Result> action)
        {
            if (result.IsFailure)
                action(result);

            return result;
        }
    }
}
