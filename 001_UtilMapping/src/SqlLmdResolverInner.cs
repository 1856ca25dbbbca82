/*
 * Turns a predicate expression tree into a SQL WHERE fragment in which every value travels as a
 * DbParameter. Resolve hands the lambda body to Visit, which recurses through AND, OR and NOT and
 * passes comparisons to VisitCompare and method calls to VisitCall. Those use GetColumn to find
 * the side that names a column and GetValue to evaluate the other side. AddParameter appends to
 * Parameters, so SqlWhere and Parameters belong together and both keep growing over repeated
 * Resolve calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using Util.Database;

namespace Util.Mapping
{
    /// <summary>
    /// SqlLmd解析器：将一个Lambda表达式解析为SQL条件和参数，所有值都作为参数
    /// </summary>
    internal class SqlLmdResolverInner
    {
        private readonly DbProviderFactory _factory;

        private readonly string _prefix;

        /// <summary>
        /// 参数字符计数（参数名的下一个序号）
        /// </summary>
        internal int ParameterIndex = 0;

        /// <summary>
        /// Sql条件
        /// </summary>
        public string SqlWhere { get; internal set; }

        /// <summary>
        /// 参数集合
        /// </summary>
        public List<DbParameter> Parameters { get; private set; }

        /// <summary>
        /// 解析器
        /// </summary>
        /// <param name="config">数据库配置，为空时使用 SQL Server 的提供程序和 "@"</param>
        public SqlLmdResolverInner(DbConfig config)
        {
            // Each setting falls back on its own, so a config with only a prefix still gets
            // SqlClientFactory, and one with only a factory still gets "@".
            _factory = config == null || config.ProviderFactory == null ? SqlClientFactory.Instance : config.ProviderFactory;
            _prefix = config == null || config.ParameterPrefix == null ? "@" : config.ParameterPrefix;
            Parameters = new List<DbParameter>();
        }

        /// <summary>
        /// 解析一个Lambda表达式，并按条件类型接在已有条件之后（空表达式不加任何条件）
        /// </summary>
        public void Resolve(Expression expression, SqlWhereType whereType)
        {
            if (expression == null)
                return;
            LambdaExpression lambda = expression as LambdaExpression;
            string sql = Visit(lambda == null ? expression : lambda.Body);
            // Every call after the first wraps both sides in parentheses, so an existing "(Age >=
            // @p0 AND Name LIKE @p1)" joined by Or with "Name IS NULL" becomes "((Age >= @p0 AND
            // Name LIKE @p1)) OR (Name IS NULL)".
            SqlWhere = string.IsNullOrEmpty(SqlWhere) ? sql : "(" + SqlWhere + ")" + (whereType == SqlWhereType.Or ? " OR " : " AND ") + "(" + sql + ")";
        }

        private string Visit(Expression expression)
        {
            switch (expression.NodeType)
            {
                case ExpressionType.AndAlso:
                case ExpressionType.OrElse:
                    BinaryExpression logic = (BinaryExpression)expression;
                    return "(" + Visit(logic.Left) + (expression.NodeType == ExpressionType.AndAlso ? " AND " : " OR ") + Visit(logic.Right) + ")";
                case ExpressionType.Equal:
                case ExpressionType.NotEqual:
                case ExpressionType.LessThan:
                case ExpressionType.LessThanOrEqual:
                case ExpressionType.GreaterThan:
                case ExpressionType.GreaterThanOrEqual:
                    return VisitCompare((BinaryExpression)expression);
                case ExpressionType.Not:
                    return "NOT (" + Visit(((UnaryExpression)expression).Operand) + ")";
                case ExpressionType.Convert:
                    return Visit(((UnaryExpression)expression).Operand);
                case ExpressionType.MemberAccess:
                    // A bare column used as a condition, such as u.IsActive, is compared with a
                    // parameter holding true. Any other member access, such as a captured
                    // variable, breaks out to the NotSupportedException.
                    if (GetColumn(expression) != null)
                        return GetColumn(expression) + " = " + AddParameter(true);
                    break;
                case ExpressionType.Call:
                    return VisitCall((MethodCallExpression)expression);
            }
            throw new NotSupportedException("不支持的表达式：" + expression);
        }

        private string VisitCompare(BinaryExpression expression)
        {
            ExpressionType type = expression.NodeType;
            Expression left = expression.Left, right = expression.Right;
            // Moves the column to the left. For 5 < u.Age the sides swap and LessThan becomes
            // GreaterThan, giving "Age > @p0". Equal and NotEqual keep their type.
            if (GetColumn(left) == null && GetColumn(right) != null)
            {
                left = expression.Right;
                right = expression.Left;
                type = type == ExpressionType.LessThan ? ExpressionType.GreaterThan : type == ExpressionType.GreaterThan ? ExpressionType.LessThan
                    : type == ExpressionType.LessThanOrEqual ? ExpressionType.GreaterThanOrEqual : type == ExpressionType.GreaterThanOrEqual ? ExpressionType.LessThanOrEqual : type;
            }
            string column = GetColumn(left);
            if (column == null)
                throw new NotSupportedException("比较的一侧必须是列：" + expression);
            string op = type == ExpressionType.Equal ? "=" : type == ExpressionType.NotEqual ? "<>" : type == ExpressionType.LessThan ? "<"
                : type == ExpressionType.LessThanOrEqual ? "<=" : type == ExpressionType.GreaterThan ? ">" : ">=";
            if (GetColumn(right) != null)
                return column + " " + op + " " + GetColumn(right);
            object value = GetValue(right);
            // Null turns into IS NULL or IS NOT NULL only for == and !=. With <, > and the like it
            // is sent as a DBNull parameter.
            if (value == null && type == ExpressionType.Equal)
                return column + " IS NULL";
            if (value == null && type == ExpressionType.NotEqual)
                return column + " IS NOT NULL";
            return column + " " + op + " " + AddParameter(value);
        }

        private string VisitCall(MethodCallExpression call)
        {
            string column = GetColumn(call.Object);
            // Only Contains, StartsWith and EndsWith on a string column become LIKE. Any other
            // string method on a column reaches the exception, because the next check excludes
            // string.
            if (call.Method.DeclaringType == typeof(string) && column != null)
            {
                string value = (string)GetValue(call.Arguments[0]);
                switch (call.Method.Name)
                {
                    case "Contains": return column + " LIKE " + AddParameter("%" + value + "%");
                    case "StartsWith": return column + " LIKE " + AddParameter(value + "%");
                    case "EndsWith": return column + " LIKE " + AddParameter("%" + value);
                }
            }
            // Covers list.Contains(u.Id), where the collection is call.Object, and
            // Enumerable.Contains(list, u.Id), where it is Arguments[0] and the column is the last
            // argument.
            if (call.Method.Name == "Contains" && call.Method.DeclaringType != typeof(string) && GetColumn(call.Arguments.Last()) != null)
            {
                IEnumerable values = (IEnumerable)GetValue(call.Object ?? call.Arguments[0]);
                List<string> names = new List<string>();
                foreach (object value in values)
                    names.Add(AddParameter(value));
                // Each element gets its own parameter. An empty collection gives "1 = 0", which
                // matches no row, since "IN ()" is not valid SQL.
                return names.Count == 0 ? "1 = 0" : GetColumn(call.Arguments.Last()) + " IN (" + string.Join(", ", names) + ")";
            }
            throw new NotSupportedException("不支持的方法：" + call);
        }

        /// <summary>
        /// 列名：Lambda参数的成员名，不是列时返回 null
        /// </summary>
        private static string GetColumn(Expression expression)
        {
            // Casts are unwrapped, so (int)u.Status still counts as a column. Only a member read
            // straight off the lambda parameter counts, so u.Address.City gives null.
            while (expression != null && expression.NodeType == ExpressionType.Convert)
                expression = ((UnaryExpression)expression).Operand;
            MemberExpression member = expression as MemberExpression;
            return member != null && member.Expression is ParameterExpression ? member.Member.Name : null;
        }

        private static object GetValue(Expression expression)
        {
            ConstantExpression constant = expression as ConstantExpression;
            if (constant != null)
                return constant.Value;
            // A non-constant, such as a captured local, is boxed to object and compiled into a
            // delegate that runs at once, so each such value costs one compilation.
            return Expression.Lambda<Func<object>>(Expression.Convert(expression, typeof(object))).Compile()();
        }

        private string AddParameter(object value)
        {
            DbParameter parameter = _factory.CreateParameter();
            // ParameterIndex spans all Resolve calls, so names never repeat (@p0, @p1, ... with
            // the default prefix). Code that sets it must keep it past the names already issued.
            parameter.ParameterName = _prefix + "p" + ParameterIndex++;
            parameter.Value = value ?? DBNull.Value;
            Parameters.Add(parameter);
            return parameter.ParameterName;
        }
    }
}
