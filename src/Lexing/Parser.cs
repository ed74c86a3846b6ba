/*
 * Walks a token array that a Lexer produces once, at construction. Current, Next, Previous and
 * Preview all read that array through one shared cursor. Next and Previous move the cursor before
 * checking bounds, so Current starts at the first token and the first Next returns the second. Any
 * out-of-range access throws a plain Exception with the text EOF! rather than returning null.
 */
using System;

namespace ObviRex.Data.Lexing
{
    public class Parser
    {
        public Parser(string source) : this(new Lexer(source))
        {
        }

        Lexer lexer;

        protected Token[] tokens;

        protected uint cur = 0;

        public Parser(Lexer lexer)
        {
            this.lexer = lexer;
            // The whole token array is produced up front, so the cursor methods below work only on
            // this array.
            tokens = lexer.Reslove();
        }

        public bool EOF()
        {
            // An empty array counts as end of input even while cur is still 0.
            if (tokens.Length == 0) return true;
            if (cur >= tokens.Length) return true;
            return false;
        }

        protected void err(string msg)
        {
            // These are plain Exception instances, not LexerException, so a handler for
            // LexerException will not catch end-of-input errors.
            throw new Exception(msg);
        }

        public Token Next()
        {
            // The cursor moves before the check, so a Next that throws still leaves cur past the
            // end.
            cur++;
            if (EOF())
            {
                err("EOF!");
            }

            return tokens[cur];
        }

        public Token Previous()
        {
            cur--;
            if (EOF())
            {
                err("EOF!");
            }

            return tokens[cur];
        }

        /// <summary>
        /// 返回当前的Token
        /// </summary>
        public Token Current
        {
            get
            {
                if (EOF())
                {
                    err("EOF!");
                }

                return tokens[cur];
            }
        }

        /// <summary>
        /// 预览下一个Token
        /// </summary>
        /// <returns></returns>
        public Token Preview(int offset = 1)
        {
            // A uint plus an int widens to long, so a negative offset gives a negative index that
            // the check below catches.
            var index = cur + offset;

            if (index < 0 || index >= tokens.Length)
            {
                err("EOF!");
            }

            return tokens[index];
        }
    }
}
