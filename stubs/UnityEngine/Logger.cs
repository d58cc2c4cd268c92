// Stand-in for the Unity engine: Logger, a log that writes each message as a line on standard error.
using System;

namespace UnityEngine
{
    public class Logger
    {
        public void Log(object message) { Console.Error.WriteLine(message); }
    }
}
