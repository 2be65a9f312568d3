/*
 * Runs two sample queries against a MyContext database and prints the results to the console. A
 * text filter is parsed by TestDynamicClass.Test into an expression, applied to the Task set, and
 * up to 20 task ids and begin dates are printed. A SQL table function is then called with a user
 * id parameter, its rows are filtered by end date, joined with the Constant list on kind and code,
 * and each match is printed.
 */
using DAL;
using ProjectManager.BL;
using ProjectManager.Cmn;
using System;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using Tools.Cmn;


namespace ProjectManagerCodeFirst
{
    class Program
    {

        static void Main(string[] args)
        {

            ServerInitializer.EnsureInit();
            // Passing null turns off Entity Framework's database initializer for MyContext, so the
            // existing schema is used as it is.
            Database.SetInitializer<MyContext>(null);

            MyContext dbContext = new MyContext();
            // The filter string becomes an expression tree rather than a compiled delegate, so
            // Where can translate it into SQL.
            var filterExpression = TestDynamicClass.Test<Task>("(((FromUser <> 261) and (FromUser <> 99)) and (RequesterCorp <> 24)) and (RequesterCorp = 16)");
            var filteredTask = dbContext.GetDbSet<Task>().Where(filterExpression);
            var query = filteredTask.Select(b => b).Take(20);
            foreach (var t in query)
            {
                Console.Write("{0} - {1} ", t.Id, t.ActualBeginDate);
            }

            SqlParameter userIdParam = new SqlParameter("@UserId", 97);
            var parameterizedQuery =
                from e in
                    dbContext.Database.SqlQuery<Vacation>("select * from pm.fn_Vacation_Get(@UserId) where createDate > '1390/05/25' ", userIdParam).
                        AsQueryable()
                where !e.ToDate.Greater("1390/09/05")
                select e;

            
            // The Constant rows are loaded with ToList, so the join on VacationKind and Code runs
            // in memory.
            var innerJoinQuery =parameterizedQuery.Join(dbContext.GetDbSet<Constant>().ToList(),
                    v => v.VacationKind,
                    c => c.Code,
                    (v, c) => new { v.Id, v.Owner, v.VacationKind, c.String });

            foreach (var va in innerJoinQuery)
            {
                Console.Write("{0} - {1} - {2} :", va.Id, va.VacationKind, va.String);
            }
            Console.WriteLine("Press Any Key....");
            Console.ReadLine();
        
        }

        static void TestDelegate()
        {

        }

        /// <summary>
        /// Scans every non-dynamic loaded assembly and returns the first type with this simple name
        /// that derives from DbContext, throwing if none matches.
        /// </summary>
        private static Type GetContextType(string contextTypeName)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                if (assembly.GetSimpleName() == "DAL")
                    Console.WriteLine();

                Type type = assembly.GetTypes()
                    .FirstOrDefault(t => t.Name == contextTypeName && typeof(DbContext).IsAssignableFrom(t));
                if (type != null)
                    return type;
            }

            throw new InvalidOperationException("Could not find the context type. Make sure the template name is using convention '{ContextTypeName}.Views.tt'");
        }

    }
}
