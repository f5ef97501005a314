/*
 * The outcome of an operation: success, or failure with an error message. Result<T> carries the
 * value of a successful operation.
 */
namespace Veldevik.Common
{
    public class Result
    {
        protected Result(bool isSuccess, string errorMessage)
        {
            IsSuccess = isSuccess;
            ErrorMessage = errorMessage;
        }

        public bool IsSuccess { get; }

        public bool IsFailure => !IsSuccess;

        public string ErrorMessage { get; }

        public static Result Ok() => new Result(true, null);

        public static Result Fail(string errorMessage) => new Result(false, errorMessage);

        public static Result<T> Ok<T>(T value) => new Result<T>(value, true, null);

        public static Result<T> Fail<T>(string errorMessage) => new Result<T>(default(T), false, errorMessage);
    }

    public class Result<T> : Result
    {
        private readonly T value;

        protected internal Result(T value, bool isSuccess, string errorMessage)
            : base(isSuccess, errorMessage)
        {
            this.value = value;
        }

        public T Value
        {
            get
            {
                if (IsFailure)
                    throw new System.InvalidOperationException(ErrorMessage);
                return value;
            }
        }
    }
}
