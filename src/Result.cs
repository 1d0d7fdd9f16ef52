/*
 * Holds whether an action succeeded and, on failure, its error message.
 */
namespace SeldaRio
{
    class Result
    {
        public bool IsSuccess { get; set; }

        public string Message { get; set; }
    }
}
