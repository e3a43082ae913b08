/*
 * Describes one runtime error for ILogService to store, with the failing method, request path and
 * user.
 */
using System;
using System.Reflection;

namespace BH.Signup.Core.Domain
{
    public class LogRequest
    {
        public Exception Exception { get; set; }
        public string Comment { get; set; }
        public MethodInfo Method { get; set; }
        public string Path { get; set; }
        public int UserID { get; set; }
    }
}
