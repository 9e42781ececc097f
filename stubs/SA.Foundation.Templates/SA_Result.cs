// Stand-in for Stan's Assets' result and error templates (SA.Foundation.Templates) that the iOS plug-in stand-ins answer with.
namespace SA.Foundation.Templates
{
    public class SA_Error
    {
        public SA_Error(int code, string message) { Code = code; Message = message; }
        public int Code { get; private set; }
        public string Message { get; private set; }
        public string FullMessage { get { return Code + "::" + Message; } }
    }

    public class SA_Result
    {
        public SA_Result() { }
        public SA_Result(SA_Error error) { Error = error; }
        public SA_Error Error { get; private set; }
        public bool IsSucceeded { get { return Error == null; } }
    }
}
