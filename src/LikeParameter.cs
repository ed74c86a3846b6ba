/*
 * Pairs a LIKE search value with a match mode; ToString builds the pattern, placing % wildcards
 * for that mode.
 */
using System;

namespace ObviRex.Data
{
    public sealed class LikeParameter
    {
        public LikeMode Mode { get; set; } = LikeMode.Contains;
        public LikeParameter(string value, LikeMode mode = LikeMode.Contains)
        {
            this.Mode = mode;
            Value = value;
        }
        public string Value { get; set; }

        /// <summary>
        /// A null string converts to a null parameter, any other string to a Contains match.
        /// </summary>
        public static implicit operator LikeParameter(string str) => str == null ? null : new LikeParameter(str, LikeMode.Contains);

        public override string ToString()
        {
            if (this.Value == null)
            {
                return null;
            }
            // A mode with no case below keeps this format and returns the value as is; Contains
            // turns "abc" into "%abc%".
            string fm = "{0}";
            switch (Mode)
            {
                case LikeMode.Contains:
                    fm = "%{0}%";
                    break;
                case LikeMode.StartWith:
                    fm = "{0}%";
                    break;
                case LikeMode.EndWith:
                    fm = "%{0}";
                    break;
            }
            return string.Format(fm, this.Value);
        }
    }
}
