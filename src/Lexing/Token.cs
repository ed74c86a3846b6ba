/*
 * A single lexed token: a fixed type, editable text and a position that only this assembly can
 * set. MatchToken always compares the type, and also compares the exact text when content is
 * given.
 */
namespace ObviRex.Data.Lexing
{
    public class Token
    {
        public Token(TokenType type, string content)
        {
            Type = type;
            Content = content;
        }

        public TokenType Type { get; }

        public string Content { get; set; }

        public int Position { get; internal set; }

        public bool MatchToken(TokenType type, string content = null)
        {
            if (content == null)
            {
                return Type == type;
            }
            else
            {
                return this.Type == type && this.Content == content;
            }
        }

        public override string ToString()
        {
            // A NUL content prints as the two characters \0, so that token stays visible in
            // output.
            return $"{Type}:[{(Content == "\0" ? @"\0" : Content)}] Position:{Position}";
        }
    }
}
