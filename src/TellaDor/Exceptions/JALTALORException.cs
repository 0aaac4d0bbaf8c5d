using System;

namespace TellaDor.Exceptions
{
    // An error of the program, with the part it came from (application id) and its code.
    public class JALTALORException : Exception
    {
        public int AppId { get; }
        public int Code { get; }
        public JALTALORException(int appId, int code, string message) : base(message) { AppId = appId; Code = code; }
    }
}
