/*
 * Exception for lexing failures that carries the failing text as Context and a settable Position;
 * ToString shows both after the message.
 */
using System;

namespace ObviRex.Data.Lexing
{
    public class LexerException : Exception
    {
        public LexerException(string message, string context) : base(message)
        {
            Context = context;
        }

        public int Position { get; set; }


        public string Context { get; set; }

        public override string ToString()
        {
            return $"在位置:{Position}发生异常。--{this.Message}\n--上下文:[{Context}]";
        }
    }
}
