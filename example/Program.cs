/*
 * Demonstrates the project's pieces in order: loading the entity library, turning off MyContext's
 * database initializer so the existing schema is used unchanged, the compiler greeting, a compiled
 * filter over tasks, a context built by a script, and a SQL-like filter applied to tasks in
 * memory. EnsureInit must run before the first MyContext is created.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using ContextByPython;
using DAL;
using MyCompiler;
using ProjectManager.BL;
using ProjectManager.Cmn;
using ProjectManagerCodeFirst;
using Tools.Cmn;

namespace Example
{
    /// <summary>
    /// The IEntityList that FilterStrToPredicate takes: filters parsed by Dynamic LINQ.
    /// </summary>
    public class EntityList : IEntityList
    {
        public LambdaExpression GetLambdaExpression<T>(string filter)
        {
            return System.Linq.Dynamic.DynamicExpression.ParseLambda<T, bool>(filter);
        }
    }

    class Program
    {
        static void Main()
        {
            ServerInitializer.EnsureInit();
            Database.SetInitializer<MyContext>(null);
            new CompilerClass().TestCompiler();

            using (var context = new MyContext())
            {
                var tasks = new CompilerClass().GetTestQueryableByCompile(context.GetDbSet<Task>());
                Console.WriteLine("Tasks the compiled filter keeps: {0}", string.Join(", ", tasks.Select(t => t.Id)));
            }

            using (var context = (MyContext)new MyPythonContextGen().GetContext())
                Console.WriteLine("The script's context: {0}, {1} tasks", context.GetType().Name, context.GetDbSet<Task>().Count());

            var entities = new[]
            {
                new Task { Id = 1, ActualBeginDate = "1390/01/01", FromUser = 5 },
                new Task { Id = 2, ActualBeginDate = "1390/01/01", FromUser = 99 },
                new Task { Id = 3, ActualBeginDate = "1390/02/01", FromUser = 5 },
            };
            // Id 1 passes both conditions, Id 2 fails "FromUser is not 99" and Id 3 fails the
            // date, so the printed line ends "keeps: 1".
            var filter = "ActualBeginDate is '1390/01/01' and FromUser is not 99";
            var predicate = TestDynamicClass.FilterStrToPredicate<Task>(new EntityList(), filter);
            Console.WriteLine("{0} keeps: {1}", filter, string.Join(", ", entities.Where(e => predicate(e)).Select(e => e.Id)));
        }
    }
}
