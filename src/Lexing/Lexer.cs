/*
 * Splits GSQL text into tokens in one left-to-right pass, tagging each token with its start offset
 * so parser errors can point into the text. Words in the keyword set become uppercased Keyword
 * tokens, while other words and backquoted text become Name tokens. Digits, single-quoted strings
 * and the fixed symbols get their own token types. Whitespace between tokens is skipped, and any
 * other character raises a LexerException that carries the nearby text.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ObviRex.Data.Lexing
{
    /// <summary>
    /// 将GSQL文本分解为Token
    /// </summary>
    public class Lexer
    {
        /// <summary>
        /// 关键字和类型名，不区分大小写
        /// </summary>
        static readonly HashSet<string> keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "CREATE", "TABLE", "CONSTRAINT", "PRIMARY", "KEY", "UNIQUE", "NOT", "NULL", "AUTO_INCREMENT",
            "DEFAULT", "COMMENT", "TRUE", "FALSE", "AND", "OR",
            "INT", "LONG", "DECIMAL", "BOOLEAN", "CHAR", "NCHAR", "VARCHAR", "NVARCHAR", "TEXT", "BINARY",
            "GUID", "DATETIME", "DATE", "TIME"
        };

        /// <summary>
        /// Two-character symbols come before their one-character prefixes, so &lt;= is not read as
        /// &lt; followed by =.
        /// </summary>
        static readonly string[] symbols = { "<=", ">=", "<>", "!=", "(", ")", ",", ";", "+", "-", "*", "/", "%", "=", "<", ">" };

        readonly string text;
        /// <summary>
        /// Shared read cursor; ReadToken and ReadString advance it past whatever they consume.
        /// </summary>
        int pos;

        public Lexer(string text)
        {
            // A null script is lexed as empty text and gives no tokens.
            this.text = text ?? "";
        }

        public Token[] Reslove()
        {
            var list = new List<Token>();
            // The cursor is reset, so the same Lexer can be resolved again from the start.
            pos = 0;
            while (true)
            {
                while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                {
                    pos++;
                }
                if (pos >= text.Length)
                {
                    break;
                }
                int start = pos;
                Token token = ReadToken();
                token.Position = start;
                list.Add(token);
            }
            return list.ToArray();
        }

        Token ReadToken()
        {
            char c = text[pos];
            // A name cannot start with a digit, but it may contain digits and underscores after
            // its first character.
            if (char.IsLetter(c) || c == '_')
            {
                int start = pos;
                while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_'))
                {
                    pos++;
                }
                string word = text.Substring(start, pos - start);
                // Keywords are uppercased so the parser can compare them exactly; names keep their
                // original spelling.
                return keywords.Contains(word) ? new Token(TokenType.Keyword, word.ToUpperInvariant()) : new Token(TokenType.Name, word);
            }
            if (char.IsDigit(c))
            {
                int start = pos;
                // The number text is kept as written, including any dots, for example 3.14.
                while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
                {
                    pos++;
                }
                return new Token(TokenType.Number, text.Substring(start, pos - start));
            }
            if (c == '`')
            {
                // A backquoted name may contain any character except a backquote, including
                // spaces, and always becomes a Name token, so `TABLE` can be used as a column
                // name.
                int end = text.IndexOf('`', pos + 1);
                if (end < 0)
                {
                    throw Error("名称缺少结束的反引号。", pos);
                }
                string name = text.Substring(pos + 1, end - pos - 1);
                pos = end + 1;
                return new Token(TokenType.Name, name);
            }
            if (c == '\'')
            {
                return ReadString();
            }
            foreach (var symbol in symbols)
            {
                if (string.CompareOrdinal(text, pos, symbol, 0, symbol.Length) == 0)
                {
                    pos += symbol.Length;
                    return new Token(TokenType.Symbol, symbol);
                }
            }
            throw Error("无法识别的字符“" + c + "”。", pos);
        }

        /// <summary>
        /// 读取单引号字符串，字符串中的''表示一个单引号
        /// </summary>
        Token ReadString()
        {
            int start = pos;
            var sb = new StringBuilder();
            // Skips the opening quote; start still points at it, so an unterminated string is
            // reported at its beginning.
            pos++;
            while (true)
            {
                if (pos >= text.Length)
                {
                    throw Error("字符串缺少结束的单引号。", start);
                }
                char c = text[pos++];
                if (c == '\'')
                {
                    // A doubled quote adds one quote and reading continues, while a single quote
                    // ends the string; 'it''s' gives it's.
                    if (pos < text.Length && text[pos] == '\'')
                    {
                        pos++;
                    }
                    else
                    {
                        break;
                    }
                }
                sb.Append(c);
            }
            return new Token(TokenType.String, sb.ToString());
        }

        /// <summary>
        /// 生成带位置和上下文（前后各20个字符）的异常
        /// </summary>
        LexerException Error(string message, int position)
        {
            // The context slice is clamped to the text, so an error near either end shows fewer
            // than 20 characters on that side.
            int from = Math.Max(0, position - 20);
            int to = Math.Min(text.Length, position + 20);
            return new LexerException(message, text.Substring(from, to - from)) { Position = position };
        }
    }
}
