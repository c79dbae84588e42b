/*
 * Result of a service call: a success flag, a message and an untyped payload.
 */
namespace myOrder.Domain
{
    public class Response
    {
        public bool IsSuccess { get; set; }

        public string Message { get; set; }

        public object Result { get; set; }
    }
}
