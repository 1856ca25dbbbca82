/*
 * Checks SqlLmdResolver, which turns lambda predicates over Person into a SQL WHERE clause plus a
 * parameter list. The first test runs each clause against a small PostgreSQL table, built once per
 * test class from the PgConnection setting. The second test inspects clause text, parameter names
 * and join order directly, without a database.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq.Expressions;
using Npgsql;
using Util.Database;
using Util.Mapping;
using Xunit;

namespace Util.Tests
{
    public class Person
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Age { get; set; }
        public bool Active { get; set; }
        public string Email { get; set; }
    }

    public class MappingTests
    {
        private static readonly string Conn = ConfigurationManager.AppSettings["PgConnection"];

        static MappingTests()
        {
            // Four rows cover what the queries need: ages on both sides of 20 and 40, one inactive
            // row and two null emails.
            Execute("DROP TABLE IF EXISTS lmd_person; CREATE TABLE lmd_person (id int, name text, age int, active boolean, email text);"
                + "INSERT INTO lmd_person VALUES (1, 'Ann', 25, true, 'ann@x.cn'), (2, 'Bob', 35, false, null), (3, 'Bea', 45, true, null), (4, 'Cy', 18, true, 'cy@x.cn');");
        }

        /// <summary>
        /// Returns the first column of every row as an int; statements that return no rows, such as
        /// the setup script, yield an empty list.
        /// </summary>
        private static List<int> Execute(string sql, IEnumerable<System.Data.Common.DbParameter> parameters = null)
        {
            List<int> ids = new List<int>();
            using (NpgsqlConnection connection = new NpgsqlConnection(Conn))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                if (parameters != null)
                    foreach (var p in parameters) command.Parameters.Add(p);
                using (var reader = command.ExecuteReader())
                    while (reader.Read()) ids.Add(reader.GetInt32(0));
            }
            return ids;
        }

        private static List<int> Query(params Expression<Func<Person, bool>>[] orCalls)
        {
            // Npgsql's factory makes the parameters PostgreSQL ones, named with the @ prefix used
            // in the clause text.
            SqlLmdResolver resolver = new SqlLmdResolver(new DbConfig { ProviderFactory = NpgsqlFactory.Instance, ParameterPrefix = "@" });
            for (int i = 0; i < orCalls.Length; i++)
                resolver.ResolveExpression(orCalls[i], i == 0 ? SqlWhereType.And : SqlWhereType.Or);
            // No quote in the clause shows that literal values travel as parameters rather than
            // being written into the SQL.
            Assert.DoesNotContain("'", resolver.SqlWhere);
            return Execute("SELECT id FROM lmd_person WHERE " + resolver.SqlWhere + " ORDER BY id", resolver.Parameters);
        }

        [Fact]
        public void ResolvedWhereSelectsTheRightRows()
        {
            int minAge = 20;
            // Captured locals such as minAge are read at resolve time. Rows 1 (age 25, active) and
            // 3 (age 45, active) match; row 2 is inactive and row 4 is 18.
            Assert.Equal(new[] { 1, 3 }, Query(x => x.Age >= minAge && x.Active));
            Assert.Equal(new[] { 1, 3 }, Query(x => x.Name == "Ann", x => 40 < x.Age));
            Assert.Equal(new[] { 2, 3 }, Query(x => x.Name.StartsWith("B")));
            // Row 1's email contains ann; no name ends in x, and null emails do not match.
            Assert.Equal(new[] { 1 }, Query(x => x.Email.Contains("ann") || x.Name.EndsWith("x")));
            List<int> wanted = new List<int> { 2, 4, 9 };
            Assert.Equal(new[] { 2, 4 }, Query(x => wanted.Contains(x.Id)));
            Assert.Equal(new[] { 2, 3 }, Query(x => x.Email == null));
            // Row 1 passes because its age is 25, and row 4 because 18 is not above 20; rows 2 and
            // 3 have no email.
            Assert.Equal(new[] { 1, 4 }, Query(x => x.Email != null && !(x.Age != 25 && x.Age > 20)));
            Person probe = new Person { Name = "Cy" };
            // Member access and a method call on a captured object are evaluated in memory, giving
            // the value Cy.
            Assert.Equal(new[] { 4 }, Query(x => x.Name == probe.Name.Trim()));
        }

        [Fact]
        public void CallsJoinByTheirWhereTypeAndNumberParametersOn()
        {
            SqlLmdResolver resolver = new SqlLmdResolver();
            // A null expression adds nothing and leaves SqlWhere null.
            resolver.ResolveExpression(null);
            Assert.Null(resolver.SqlWhere);
            resolver.ResolveExpression((Expression<Func<Person, bool>>)(x => x.Age > 1 && x.Name == "a"));
            resolver.ResolveExpression((Expression<Func<Person, bool>>)(x => x.Age < 9), SqlWhereType.Or);
            resolver.ResolveExpression((Expression<Func<Person, bool>>)(x => x.Active));
            // Each call is wrapped in parentheses and joined to everything before it, and with no
            // where type given the join is AND. Parameter numbers keep counting across calls, from
            // @p0 to @p3.
            Assert.Equal("(((Age > @p0 AND Name = @p1)) OR (Age < @p2)) AND (Active = @p3)", resolver.SqlWhere);
            Assert.Equal(new[] { "@p0", "@p1", "@p2", "@p3" }, resolver.Parameters.ConvertAll(p => p.ParameterName));
            // Without a DbConfig, the parameters are SqlParameter instances.
            Assert.IsType<SqlParameter>(resolver.Parameters[0]);
            string name = "Ann";
            // A method on a captured value taking the row member as argument is not supported and
            // throws.
            Assert.Throws<NotSupportedException>(() => resolver.ResolveExpression((Expression<Func<Person, bool>>)(x => name.Contains(x.Name))));
        }
    }
}
