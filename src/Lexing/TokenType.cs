namespace ObviRex.Data.Lexing
{
    /// <summary>
    /// Token的类型
    /// </summary>
    public enum TokenType
    {
        /// <summary>
        /// 关键字和类型名，内容一律为大写
        /// </summary>
        Keyword,
        /// <summary>
        /// 名称，保留原有大小写，不含反引号
        /// </summary>
        Name,
        Number,
        /// <summary>
        /// 字符串，内容不含引号，''已还原为一个引号
        /// </summary>
        String,
        Symbol
    }
}
