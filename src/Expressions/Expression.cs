/*
 * Syntax-tree nodes the GSQL parser produces for default values and nested expressions. Each node
 * only holds data, and SQLTextGenerator chooses how to write a node by its concrete type. Literals
 * keep their source text, names and functions keep their spelling, and binary and bracket nodes
 * contain other nodes.
 */
using System.Collections.Generic;

namespace ObviRex.Data.Expressions
{
    /// <summary>
    /// 表达式结点的基类
    /// </summary>
    public abstract class Expression
    {
    }

    /// <summary>
    /// 数字，保留原文
    /// </summary>
    public class NumberExpression : Expression
    {
        public string Content { get; set; }
    }

    /// <summary>
    /// 字符串，不含引号
    /// </summary>
    public class StringExpression : Expression
    {
        public string Content { get; set; }
    }

    /// <summary>
    /// TRUE或FALSE
    /// </summary>
    public class BooleanExpression : Expression
    {
        public bool Content { get; set; }
    }

    /// <summary>
    /// NULL
    /// </summary>
    public class NullExpression : Expression
    {
    }

    /// <summary>
    /// 名称（表名、列名等）
    /// </summary>
    public class NameExpression : Expression
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// 函数调用，例如NOW()
    /// </summary>
    public class FunctionExpression : Expression
    {
        public string Name { get; set; }

        /// <summary>
        /// Get-only and created up front, so the parser adds arguments in order; a call with no
        /// arguments leaves the list empty.
        /// </summary>
        public List<Expression> Arguments { get; } = new List<Expression>();
    }

    /// <summary>
    /// 二元运算，Operator为运算符原文（AND、OR为大写）
    /// </summary>
    public class BinaryExpression : Expression
    {
        public Expression Left { get; set; }

        /// <summary>
        /// Holds the operator text exactly as the lexer produced it, for example + or &lt;&gt;.
        /// </summary>
        public string Operator { get; set; }

        public Expression Right { get; set; }
    }

    /// <summary>
    /// 括号中的表达式
    /// </summary>
    public class BracketExpression : Expression
    {
        public Expression Content { get; set; }
    }
}
