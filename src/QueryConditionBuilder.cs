/*
 * Builds a query condition as a binary tree of nodes and renders it as SQL text with parentheses
 * around every operand. The fluent helpers create leaf nodes (QueryCondition for comparisons,
 * NullAssertCondition for null tests) and hand them to Put, which fills Left, then Right, then
 * wraps the whole existing tree as the Left of a new root for each further node. and() and or()
 * only store a pending logical operator; the next join consumes and clears it, and joining without
 * one throws. other() attaches a whole nested builder as a single operand. The text generator
 * given to the builder is passed to every node it creates.
 */
using System;

namespace ObviRex.Data
{
    /// <summary>
    /// 查询条件帮助类。
    /// </summary>
    public class QueryConditionBuilder
    {
        /// <summary>
        /// Of the node types shown, only NullAssertCondition reads this generator when rendering.
        /// </summary>
        private readonly SQLTextGenerator sqlTextGenerator;

        /// <summary>
        /// 创建新的实例，并指定该实例需要将查询条件转换成TSQL格式所使用的SQL文本生成器。
        /// </summary>
        /// <param name="textGenerator"></param>
        public QueryConditionBuilder(SQLTextGenerator textGenerator)
        {
            this.sqlTextGenerator = textGenerator;
            // The tree starts as an empty node rather than null, so Put and other can read
            // tree.Left directly, and an empty builder renders through the tree's own "(1 = 1)"
            // case.
            this.tree = new QueryConditionTree(textGenerator);
        }

        /// <summary>
        /// Root of the condition; Put (for a third or later node) and other replace it with a new
        /// root that holds the old one as Left.
        /// </summary>
        QueryConditionTree tree = null;

        /// <summary>
        /// 获取当前查询条件的表示文本。如果尚未构建查询条件，则返回“(1 = 1)”。
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (tree == null) return "(1 = 1)";
            else return tree.ToText();
        }

        /// <summary>
        /// 获取当前查询条件的表示文本。如果尚未构建查询条件，则返回“(1 = 1)”。
        /// </summary>
        /// <returns></returns>
        public string ToText()
        {
            return this.ToString();
        }

        /// <summary>
        /// Pending operator from and()/or(); null means none is pending, and consuming it resets it
        /// to null, so every join after the first needs its own and()/or().
        /// </summary>
        LogicalOperator? lastLogic = null;

        /// <summary>
        /// Returns and clears the pending operator in one step. Example: equal(A), and(), equal(B),
        /// equal(C) throws on C, because the And was used up when B was joined.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        LogicalOperator useLastLogicOperator()
        {
            if (this.lastLogic.HasValue)
            {
                var opr = this.lastLogic.Value;
                this.lastLogic = null;
                return opr;
            }
            else
            {
                throw new Exception("未指明要使用逻辑运算符，请在加入条件时先使用“and()”或“or()”方法来指明逻辑运算符。");
            }
        }

        /// <summary>
        /// 使用常规关系运算符添加查询条件。
        /// </summary>
        /// <param name="left"></param>
        /// <param name="opr"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        [System.Diagnostics.DebuggerStepThrough]
        public QueryConditionBuilder Normal(string left, ComparisonOperator opr, object right)
        {
            // The right operand is converted to T-SQL text when it is added, so the node keeps
            // finished text in Right rather than the raw value.
            var sql = new SqlValue(right);
            string sRight = sql.ToTSqlText();

            var condition = new QueryCondition(this.sqlTextGenerator)
            {
                Left = left,
                Operator = opr,
                Right = sRight
            };

            this.Put(condition);

            return this;
        }

        /// <summary>
        /// 将指定的个查询条件添加到内置逻辑树中。
        /// </summary>
        /// <param name="queryCondition"></param>
        /// <returns></returns>
        public QueryConditionBuilder Put(IQueryCondition queryCondition)
        {
            // The first node fills Left without consuming an operator, so an and() called before
            // it stays pending and is used by the second node.
            if (tree.Left == null)
            {
                tree.Left = queryCondition;
            }
            else if (tree.Right == null)
            {
                //设置运算符
                var logic = useLastLogicOperator();
                // The operator is taken before Right is set, so a missing and()/or() throws and
                // leaves the tree unchanged.
                tree.Operator = logic;

                tree.Right = queryCondition;
            }
            else
            {
                //设置运算符
                var logic = useLastLogicOperator();

                //根据运算符新建一个逻辑树，将其设置为当前逻辑树的左节点；将queryCondition设置为该新建逻辑树的右节点
                var newTree = new QueryConditionTree(this.sqlTextGenerator)
                {
                    Left = this.tree,
                    Operator = logic,
                    Right = queryCondition
                };

                // Later nodes grow the tree to the left, giving strict left-to-right grouping with
                // no precedence: A, and B, or C renders as ((A) AND (B)) OR (C).
                this.tree = newTree;
            }

            return this;
        }

        /// <summary>
        /// 使用指定的操作Action向当前查询条件添加另外一个查询条件，指定的Action对象直接修改的是一个新的QueryConditionBuilder实例。
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public QueryConditionBuilder other(Action<QueryConditionBuilder> action)
        {
            // Only an empty Left is checked, so a tree holding a single node is joined as it
            // stands.
            if (tree.Left == null)
            {
                throw new Exception("当前查询条件的逻辑树为空，无法连接另外一个查询条件。");
            }

            //请空action参数并没任何意义，不过这里做这样的处理也无大碍。
            var qcBuilder = new QueryConditionBuilder(this.sqlTextGenerator);
            // With a null action the nested tree stays empty and becomes an operand that renders
            // as "(1 = 1)".
            action?.Invoke(qcBuilder);

            var leftTree = this.tree;
            var rightTree = qcBuilder.tree;
            // The operator is taken inside the initializer, after action has run but before the
            // assignment, so a missing and()/or() throws with this.tree unchanged. Example:
            // equal(A), and(), then other with a builder doing equal(B), or(), equal(C) renders as
            // ((A)) AND ((B) OR (C)), keeping the nested group together.
            this.tree = new QueryConditionTree(this.sqlTextGenerator)
            {
                Left = leftTree,
                Right = rightTree,
                Operator = useLastLogicOperator()
            };

            return this;
        }

        /// <summary>
        /// 向当前查询条件添加与另外一个查询条件的逻辑关系，下一次调用添加查询条件的相关方法时会使用该逻辑关系与这些查询条件进行连接，而且使用后，该逻辑关系被清除，直到再次调用“and()”或“or()”方法来添加逻辑关系。
        /// </summary>
        /// <returns></returns>
        public QueryConditionBuilder and()
        {
            // Each call overwrites the pending operator, so and() followed by or() before a
            // condition leaves only Or.
            this.lastLogic = LogicalOperator.And;
            return this;
        }

        /// <summary>
        /// 向当前查询条件添加与另外一个查询条件的逻辑关系，下一次调用添加查询条件的相关方法时会使用该逻辑关系与这些查询条件进行连接，而且使用后，该逻辑关系被清除，直到再次调用“and()”或“or()”方法来添加逻辑关系。
        /// </summary>
        /// <returns></returns>
        public QueryConditionBuilder or()
        {
            this.lastLogic = LogicalOperator.Or;
            return this;
        }

        /// <summary>
        /// 向当前查询条件添加指定两部分相等的查询条件。要求添加的查询条件与当前查询条件之间的逻辑关系已经通过调用“and()”、“or()”方法来设置。
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public QueryConditionBuilder equal(string left, object right)
        {
            // The comparison helpers differ only in the operator passed to Normal, which converts
            // the value and calls Put.
            this.Normal(left, ComparisonOperator.Equal, right);
            return this;
        }

        /// <summary>
        /// 向当前查询条件添加指定两部分不相等的查询条件。要求添加的查询条件与当前查询条件之间的逻辑关系已经通过调用“and()”、“or()”方法来设置。
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public QueryConditionBuilder unequal(string left, object right)
        {
            this.Normal(left, ComparisonOperator.Unequal, right);
            return this;
        }

        /// <summary>
        /// 向当前查询条件添加指定左部大于右部的查询条件。要求添加的查询条件与当前查询条件之间的逻辑关系已经通过调用“and()”、“or()”方法来设置。
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public QueryConditionBuilder greater(string left, object right)
        {
            this.Normal(left, ComparisonOperator.Greater, right);
            return this;
        }

        /// <summary>
        /// 向当前查询条件添加指定左部小于右部的查询条件。要求添加的查询条件与当前查询条件之间的逻辑关系已经通过调用“and()”、“or()”方法来设置。
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public QueryConditionBuilder less(string left, object right)
        {
            this.Normal(left, ComparisonOperator.Less, right);
            return this;
        }

        /// <summary>
        /// 向当前查询条件添加指定左部大于等于右部的查询条件。要求添加的查询条件与当前查询条件之间的逻辑关系已经通过调用“and()”、“or()”方法来设置。
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public QueryConditionBuilder greaterOrEqual(string left, object right)
        {
            this.Normal(left, ComparisonOperator.GreaterOrEqual, right);
            return this;
        }

        /// <summary>
        /// 向当前查询条件添加指定左部小于等于右部的查询条件。要求添加的查询条件与当前查询条件之间的逻辑关系已经通过调用“and()”、“or()”方法来设置。
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public QueryConditionBuilder lessOrEqual(string left, object right)
        {
            this.Normal(left, ComparisonOperator.LessOrEqual, right);
            return this;
        }

        /// <summary>
        /// 向当前查询条件添加指定左部包含右部的查询条件。要求添加的查询条件与当前查询条件之间的逻辑关系已经通过调用“and()”、“or()”方法来设置。
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public QueryConditionBuilder contains(string left, string right)
        {
            // The pattern is built before conversion: "ab" becomes "%ab%", rendered with LIKE.
            this.Normal(left, ComparisonOperator.Contains, new SqlValue("%" + right + "%"));

            return this;
        }

        /// <summary>
        /// 向当前查询条件添加右部是左部的左匹配子串的查询条件。要求添加的查询条件与当前查询条件之间的逻辑关系已经通过调用“and()”、“or()”方法来设置。
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public QueryConditionBuilder startwith(string left, string right)
        {
            // "ab" becomes "ab%", matching values that begin with ab.
            this.Normal(left, ComparisonOperator.StartWith, new SqlValue(right + "%"));
            return this;
        }

        /// <summary>
        /// 向当前查询条件添加右部是左部的右匹配子串的查询条件。要求添加的查询条件与当前查询条件之间的逻辑关系已经通过调用“and()”、“or()”方法来设置。
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public QueryConditionBuilder endwith(string left, string right)
        {
            // "ab" becomes "%ab", matching values that end with ab.
            this.Normal(left, ComparisonOperator.EndWith, new SqlValue("%" + right));
            return this;
        }

        /// <summary>
        /// 向当前查询条件添加指定左部在右部集合中的查询条件。要求添加的查询条件与当前查询条件之间的逻辑关系已经通过调用“and()”、“or()”方法来设置。
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public QueryConditionBuilder inlist(string left, params object[] right)
        {
            // A null list adds no node and leaves any pending operator in place for the next
            // condition; an empty array is still converted and added.
            if(right != null)
            {
                // The whole list is converted into one text value, which becomes the Right of an
                // IN node.
                var sRight = SqlUtility.ConvertToTSqlText(right);
                this.putInListCondition(left, sRight);
            }
            return this;
        }

        /// <summary>
        /// Builds the IN node directly instead of through Normal, because the list text is already
        /// converted and Normal would pass it through SqlValue again.
        /// </summary>
        private void putInListCondition(string left, string listText)
        {
            var condition = new QueryCondition(this.sqlTextGenerator)
            {
                Left = left,
                Operator = ComparisonOperator.In,
                Right = listText
            };

            this.Put(condition);
        }

        /// <summary>
        /// 向当前查询条件添加指定左部在右部集合中的查询条件。要求添加的查询条件与当前查询条件之间的逻辑关系已经通过调用“and()”、“or()”方法来设置。
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        public QueryConditionBuilder inlist(string left, System.Collections.Generic.IEnumerable<object> right)
        {
            // Same null rule as the array overload: nothing is added and the pending operator is
            // kept.
            if (right != null)
            {
                var sRight = SqlUtility.ConvertToTSqlText(right);
                this.putInListCondition(left, sRight);
            }

            return this;
        }

        /// <summary>
        /// 向当前查询条件添加条件“左部为空”。要求添加的查询条件与当前查询条件之间的逻辑关系已经通过调用“and()”、“or()”方法来设置。
        /// </summary>
        /// <param name="left"></param>
        /// <returns></returns>
        public QueryConditionBuilder isnull(string left)
        {
            // Negation false selects the generator's NullAssert text; isnotnull below sets it true
            // to select NotNullAssert.
            var condition = new NullAssertCondition(this.sqlTextGenerator)
            {
                Left = left,
                Negation = false
            };

            this.Put(condition);
            return this;
        }

        /// <summary>
        /// 向当前查询条件添加条件“左部不为空”。要求添加的查询条件与当前查询条件之间的逻辑关系已经通过调用“and()”、“or()”方法来设置。
        /// </summary>
        /// <param name="left"></param>
        /// <returns></returns>
        public QueryConditionBuilder isnotnull(string left)
        {
            var condition = new NullAssertCondition(this.sqlTextGenerator)
            {
                Left = left,
                Negation = true
            };

            this.Put(condition);
            return this;
        }
    }

    /// <summary>
    /// 查询条件的基本结点。
    /// </summary>
    public class QueryCondition : IQueryCondition
    {
        private readonly SQLTextGenerator sqlTextGenerator;

        /// <summary>
        /// Constructed only inside this assembly, so outside code gets comparison nodes through the
        /// builder.
        /// </summary>
        internal QueryCondition(SQLTextGenerator textGenerator)
        {
            this.sqlTextGenerator = textGenerator;
        }

        /// <summary>
        /// 左操作数。
        /// </summary>
        public string Left { get; set; }
        /// <summary>
        /// 比较（关系）操作符。
        /// </summary>
        public ComparisonOperator Operator { get; set; }

        /// <summary>
        /// 右操作数。
        /// </summary>
        public object Right { get; set; }

        /// <summary>
        /// 获取当期那查询条件的文本表现形式。
        /// </summary>
        /// <returns></returns>
        public string ToText()
        {
            // Joins Left, the operator text and Right with single spaces and adds no parentheses;
            // the enclosing tree supplies them.
            System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
            strBuilder.Append(this.Left);
            strBuilder.Append(" ");
            strBuilder.Append(GetComparisonOperatorText(this.Operator));
            strBuilder.Append(" ");
            strBuilder.Append(this.Right);

            return strBuilder.ToString();
        }

        /// <summary>
        /// 获取当期那查询条件的文本表现形式。
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.ToText();
        }


        /// <summary>
        /// 获取指定的算数操作类型的文本。
        /// </summary>
        /// <param name="opr"></param>
        /// <returns></returns>
        public static string GetComparisonOperatorText(ComparisonOperator opr)
        {
            // Contains, StartWith and EndWith all render as LIKE; they differ only in where the
            // builder placed %. Any other value, including an enum member without a case here,
            // throws NotSupportedException.
            switch (opr)
            {
                case ComparisonOperator.Equal:
                    return "=";
                case ComparisonOperator.Unequal:
                    return "!=";
                case ComparisonOperator.Greater:
                    return ">";
                case ComparisonOperator.Less:
                    return "<";
                case ComparisonOperator.GreaterOrEqual:
                    return ">=";
                case ComparisonOperator.LessOrEqual:
                    return "<=";
                case ComparisonOperator.Contains:
                    return "LIKE";
                case ComparisonOperator.StartWith:
                    return "LIKE";
                case ComparisonOperator.EndWith:
                    return "LIKE";
                case ComparisonOperator.In:
                    return "IN";
                default:
                    throw new NotSupportedException();
            }
        }
    }

    /// <summary>
    /// 查询条件逻辑树。
    /// </summary>
    public class QueryConditionTree : IQueryCondition
    {
        /// <summary>
        /// Internal like the other node constructors, so new trees come from the builder.
        /// </summary>
        internal QueryConditionTree(SQLTextGenerator textGenerator)
        {
            this.sqlTextGenerator = textGenerator;
        }

        private readonly SQLTextGenerator sqlTextGenerator;

        /// <summary>
        /// 左查询条件。
        /// </summary>
        public IQueryCondition Left { get; set; }

        /// <summary>
        /// 逻辑操作符。
        /// </summary>
        public LogicalOperator Operator { get; set; }

        /// <summary>
        /// 右查询条件。
        /// </summary>
        public IQueryCondition Right { get; set; }

        /// <summary>
        /// 获取当期那查询条件的文本表现形式。
        /// </summary>
        /// <returns></returns>
        public string ToText()
        {
            // Operands are formatted through ToString, which each node type maps to ToText, so
            // rendering recurses down the tree. With only Left set the Operator is not read, so a
            // lone node renders as "(A)".
            if (Left == null)
            {
                return "(1 = 1)";
            }
            else if (Right == null)
            {
                return string.Format("({0})", this.Left);
            }
            else
            {
                // Each operand gets its own parentheses, so nested trees produce doubled brackets
                // such as ((A) AND (B)) OR (C).
                return string.Format("({0}) {1} ({2})", Left, GetLogicalOperatorText(this.Operator), Right);
            }
        }

        /// <summary>
        /// 获取当期那查询条件的文本表现形式。
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.ToText();
        }

        /// <summary>
        /// 获取指定的逻辑操作类型的文本。
        /// </summary>
        /// <param name="opr"></param>
        /// <returns></returns>
        public static string GetLogicalOperatorText(LogicalOperator opr)
        {
            // Only And and Or have text; any other value throws NotSupportedException.
            switch (opr)
            {
                case LogicalOperator.And:
                    return "AND";
                case LogicalOperator.Or:
                    return "OR";
                default:
                    throw new NotSupportedException();
            }
        }
    }

    /// <summary>
    /// 空断言判断。
    /// </summary>
    public class NullAssertCondition : IQueryCondition
    {
        private readonly SQLTextGenerator sqlTextGenerator;

        internal NullAssertCondition(SQLTextGenerator textGenerator)
        {
            sqlTextGenerator = textGenerator;
        }


        /// <summary>
        /// 是否标准取反空值判断。
        /// </summary>
        public bool Negation { get; set; } = false;

        /// <summary>
        /// Column or expression text placed before the null test.
        /// </summary>
        public string Left { get; set; }

        /// <summary>
        /// 用文本的形式表现当前查询条件。
        /// </summary>
        /// <returns></returns>
        public string ToText()
        {
            // Left and the generator's text are joined by one space, so the generator's NullAssert
            // and NotNullAssert values supply the whole test wording.
            return this.Left + " " +
                (this.Negation ? this.sqlTextGenerator.NotNullAssert : this.sqlTextGenerator.NullAssert);
        }

        /// <summary>
        /// 用文本的形式表现当前查询条件。
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.ToText();
        }
    }
}
