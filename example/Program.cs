/*
 * Console demo that prints a pinyin string, an MD5 hash, and a SQL condition built from two
 * lambdas joined with OR, followed by each parameter's name and value.
 */
using System;
using System.Linq.Expressions;
using Util.Common;
using Util.Database;
using Util.Mapping;

namespace Example
{
    public class User
    {
        public string Name { get; set; }
        public int Age { get; set; }
    }

    /// <summary>
    /// 调用类库的简短示例：拼音、MD5、Lambda 转 SQL 条件
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            Console.WriteLine("拼音: " + StrHelper.GetPinYinString("怎么可以"));
            Console.WriteLine("MD5: " + MD5Helper.ToMD5Code("hello"));

            // minAge is a captured local, so the expression tree refers to the variable rather
            // than to the literal 18.
            int minAge = 18;
            SqlLmdResolver resolver = new SqlLmdResolver();
            resolver.ResolveExpression((Expression<Func<User, bool>>)(u => u.Age >= minAge && u.Name.StartsWith("张")));
            resolver.ResolveExpression((Expression<Func<User, bool>>)(u => u.Name == null), SqlWhereType.Or);
            Console.WriteLine("WHERE " + resolver.SqlWhere);
            foreach (var parameter in resolver.Parameters)
                Console.WriteLine("  " + parameter.ParameterName + " = " + parameter.Value);
        }
    }
}
