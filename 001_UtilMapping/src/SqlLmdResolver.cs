using System.Collections.Generic;
using System.Linq.Expressions;
using System.Data.Common;
using Util;
using Util.Database;

namespace Util.Mapping
{
    /// <summary>
    /// SqlLmd解析器
    /// </summary>
    public class SqlLmdResolver
    {
        /// <summary>
        /// 参数字符计数
        /// </summary>
        internal int ParameterIndex = 0;

        /// <summary>
        /// Sql条件
        /// </summary>
        public string _SqlWhere;

        /// <summary>
        /// Sql条件
        /// </summary>
        public string SqlWhere { get { return _SqlWhere; } }

        /// <summary>
        /// 参数集合
        /// </summary>
        private List<DbParameter> _Parameters;

        /// <summary>
        /// 参数集合
        /// </summary>
        public List<DbParameter> Parameters { get { return _Parameters; } }

        /// <summary>
        /// 数据库配置
        /// </summary>
        private DbConfig _Config;

        /// <summary>
        /// 解析一个表达式
        /// </summary>
        /// <param name="config">数据库配置</param>
        public SqlLmdResolver( DbConfig config = null )
        {
            _Config = config;
        }

        /// <summary>
        /// 解析一个Lambda表达式
        /// </summary>
        /// <param name="expression">表达式</param>
        /// <param name="whereType">SQL条件类型</param>
        public void ResolveExpression( Expression expression = null, SqlWhereType whereType = SqlWhereType.And )
        {
            // Each call gets a fresh inner resolver built with the same config. It starts from the
            // condition and parameter count so far, joins this call's condition to it by whereType
            // and numbers its parameters on, so names stay unique across calls.
            SqlLmdResolverInner resolver = new SqlLmdResolverInner( _Config ) { SqlWhere = _SqlWhere, ParameterIndex = ParameterIndex };
            resolver.Resolve( expression, whereType );
            ParameterIndex = resolver.ParameterIndex;

            _SqlWhere = resolver.SqlWhere;

            // The first call adopts the inner resolver's own list as Parameters. Later calls
            // append to that list, so parameters from every call are kept in call order.
            if ( _Parameters == null )
                _Parameters = resolver.Parameters;
            else
                _Parameters.AddRange( resolver.Parameters );
        }

        private struct SqlOperand
        {
            public string Text;
            public object Value;
        }
    }
}
