/*
 * Result holders: a login error message, and a numeric code for request callbacks.
 */
using LitJson;

namespace MELDERIX
{
    public class LoginResult : IResult{
        public string Error { get; set; }
    }
    public class BaseCallResult
    {
        public uint resultCode;
    }
}
