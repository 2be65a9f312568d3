/*
 * Integration tests against the SQL Server database named by the MyContext connection string. The
 * Rows fixture seeds tasks, constants and leave rows with fixed Ids once for the class and deletes
 * them afterwards. The tests run the entry point of the assembly holding TestDynamicClass with
 * console output captured, inspect MyContext's model, and exercise the compiler and the
 * script-built context, one test at a time.
 */
using System;
using System.Configuration;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ContextByPython;
using DAL;
using MyCompiler;
using ProjectManager.BL;
using ProjectManager.Cmn;
using ProjectManagerCodeFirst;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The rows that the jobs are tested on, seeded through the SQL Server stand-in and deleted after.
    /// </summary>
    public class Rows : IDisposable
    {
        public Rows()
        {
            ServerInitializer.EnsureInit();
            Database.SetInitializer<MyContext>(null);
            // Clears rows left by an earlier run that stopped before Dispose, since the inserts
            // give explicit Ids and would otherwise collide.
            Dispose();
            // Values go in as Id, ActualBeginDate, FromUser, RequesterCorp; with FromUser 1 and
            // RequesterCorp 16 these 25 rows pass every condition.
            for (var id = 900001; id <= 900025; id++)
                Execute("insert into [pm].[Task] values (@p0, @p1, @p2, @p3)", id, "1390/01/01", 1, 16);
            // Each of these fails one condition of Main's filter; the last two are for the compiled filter.
            foreach (var task in new[] { new[] { 900026, 261, 16 }, new[] { 900027, 99, 16 }, new[] { 900028, 1, 24 },
                new[] { 900029, 1, 17 }, new[] { 193986, 1, 0 }, new[] { 193987, 1, 0 } })
                Execute("insert into [pm].[Task] values (@p0, @p1, @p2, @p3)", task[0], "1390/01/01", task[1], task[2]);
            // Columns are Id, Code, String; codes 9001 and 9002 are the kinds the leave rows point
            // at, and 9003 has no row.
            Execute("insert into [pm].[Constant] values (@p0, @p1, @p2)", 900001, 9001, "Sick");
            Execute("insert into [pm].[Constant] values (@p0, @p1, @p2)", 900002, 9002, "Annual");
            // Values are Id, Owner, VacationKind and two date texts; only 800001 and 800006 are
            // expected back, and 800003's kind 9003 has nothing to join to.
            foreach (var leave in new[] { new object[] { 800001, 97, 9001, "1390/09/05", "1390/06/01" },
                new object[] { 800002, 97, 9002, "1390/09/06", "1390/06/01" }, new object[] { 800003, 97, 9003, "1390/08/01", "1390/06/01" },
                new object[] { 800004, 97, 9002, "1390/08/01", "1390/05/25" }, new object[] { 800005, 98, 9002, "1390/08/01", "1390/06/01" },
                new object[] { 800006, 97, 9002, "1390/08/01", "1390/05/26" } })
                Execute("insert into [pm].[Vacation] values (@p0, @p1, @p2, @p3, @p4)", leave);
        }

        public void Dispose()
        {
            // Deletes exactly the seeded Ids, including the two below 900000 used by the compiled
            // filter.
            Execute("delete from [pm].[Task] where [Id] in (193986, 193987) or [Id] > 900000");
            Execute("delete from [pm].[Constant] where [Id] > 900000");
            Execute("delete from [pm].[Vacation] where [Id] > 800000");
        }

        static void Execute(string sql, params object[] values)
        {
            using (var connection = new SqlConnection(ConfigurationManager.ConnectionStrings["MyContext"].ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                // Binds values by position, values[0] to @p0 and so on, so each SQL text must name
                // its parameters in that order.
                for (var i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }
    }

    /// <summary>
    /// The jobs and their rules.
    /// </summary>
    public class JobTests : IClassFixture<Rows>
    {
        /// <summary>
        /// Sends console output to a buffer and feeds one empty line as input, so a ReadLine
        /// waiting for a key press returns instead of blocking.
        /// </summary>
        static string Output(Action action)
        {
            var output = new StringWriter();
            Console.SetOut(output);
            Console.SetIn(new StringReader(Environment.NewLine));
            action();
            return output.ToString();
        }

        static string RunMain()
        {
            return Output(() => typeof(TestDynamicClass).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] }));
        }

        [Fact]
        public void MainListsAtMostTwentyTasksThatPassTheFilter()
        {
            // 25 seeded tasks qualify, so a count of exactly 20 shows the list is capped, and none
            // of the six failing rows may appear.
            var ids = Regex.Matches(RunMain(), @"(\d+) - 1390/01/01 ").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToList();
            Assert.Equal(20, ids.Count);
            Assert.Empty(ids.Intersect(new[] { 900026, 900027, 900028, 900029, 193986, 193987 }));
        }

        [Fact]
        public void MainJoinsTheLeaveRecordsWithTheirKindsAndWaitsForALine()
        {
            var output = RunMain();
            var leaves = Regex.Matches(output, @"8000\d\d - \d+ - \w+ :").Cast<Match>().Select(m => m.Value);
            // Sorted so the check does not depend on the order Main prints them in.
            Assert.Equal(new[] { "800001 - 9001 - Sick :", "800006 - 9002 - Annual :" }, leaves.OrderBy(l => l));
            // The closing prompt shows Main reached its wait for a line, which Output satisfies.
            Assert.EndsWith("Press Any Key...." + Environment.NewLine, output);
        }

        [Fact]
        public void ModelMapsTheTaggedTypesWithTheirKeysAndNoOthers()
        {
            using (var context = new MyContext())
            {
                var types = ((IObjectContextAdapter)context).ObjectContext.MetadataWorkspace.GetItems<EntityType>(DataSpace.CSpace);
                Assert.Equal(new[] { "CaseParam", "CaseParamValue", "ClassInfo", "Constant", "MethodInfo", "Task" }, types.Select(t => t.Name).OrderBy(n => n));
                Assert.Equal(new[] { "Value", "Version", "CaseParam" }, types.Single(t => t.Name == "CaseParamValue").KeyMembers.Select(m => m.Name));
                Assert.Equal(new[] { "Id", "Version", "ClassInfo" }, types.Single(t => t.Name == "MethodInfo").KeyMembers.Select(m => m.Name));
                // Counting runs the query, which is where the unmapped type fails.
                Assert.Throws<InvalidOperationException>(() => context.Set<MobileDocument>().Count());
            }
        }

        [Fact]
        public void SqlErrorArrivesAsSqlException()
        {
            // Assert.Throws needs the exact type, so the error must not arrive wrapped in another
            // exception.
            using (var context = new MyContext())
                Assert.Throws<SqlException>(() => context.Database.SqlQuery<int>("select [Id] from [pm].[Missing]").ToList());
        }

        [Fact]
        public void CompilerRunsTheGreeting()
        {
            Assert.Equal("Hello, world!  Alex" + Environment.NewLine, Output(() => new CompilerClass().TestCompiler()));
        }

        [Fact]
        public void CompiledFilterIsComposedOntoTheQueryOfTasks()
        {
            using (var context = new MyContext())
            {
                var ids = new CompilerClass().GetTestQueryableByCompile(context.GetDbSet<Task>()).Select(t => t.Id).ToList();
                // 193987 must appear while every Id exceeds 193986, so the filter's cut falls
                // between the two seeded rows.
                Assert.Contains(193987, ids);
                Assert.All(ids, id => Assert.True(id > 193986));
            }
        }

        [Fact]
        public void ScriptBuildsAContextThatQueries()
        {
            // 29 is the 25 passing tasks plus the four at 900026 to 900029; IsAssignableFrom also
            // hands back the context typed as MyContext.
            using (var context = Assert.IsAssignableFrom<MyContext>(new MyPythonContextGen().GetContext()))
                Assert.Equal(29, context.GetDbSet<Task>().Count(t => t.Id > 900000));
        }

        [Fact]
        public void FailingScriptGivesNull()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // A class on an undefined base makes the script fail, and GetContext, reading this
            // file from the current directory, must then return null.
            File.WriteAllText(Path.Combine(folder, "MyScriptTestFile.txt"), "class MyClass(NoSuchBase): pass");
            var current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                Assert.Null(new MyPythonContextGen().GetContext());
            }
            finally
            {
                // Restored in finally so later tests find the real script even when the assertion
                // fails.
                Environment.CurrentDirectory = current;
            }
        }
    }
}
