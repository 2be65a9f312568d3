/*
 * Builds C# source text at runtime with CodeDom, compiles it into in-memory assemblies, and calls
 * the compiled static methods through reflection. TestCompiler compiles a method that writes a
 * greeting and invokes it with one name. GetTestQueryableByCompile compiles a query filter once,
 * keeps its MethodInfo in a static field shared by every instance, and applies it to the query it
 * receives. When compilation reports errors, both methods print each error to the console and wait
 * for a line of input before returning.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Threading.Tasks;
using Task = ProjectManager.Cmn.Task;
namespace MyCompiler
{
    public class CompilerClass
    {
        /// <summary>
        /// Stays null until GetTestQueryableByCompile compiles successfully, and is never set on
        /// failure, so every call that fails compiles the source again.
        /// </summary>
        static System.Reflection.MethodInfo compiledFilter;
        public void TestCompiler()
        {
            CodeDomProvider provider = CodeDomProvider.CreateProvider("C#");
            CompilerParameters param = new CompilerParameters();
            param.GenerateInMemory = true;
            param.ReferencedAssemblies.Add("System.dll");
            param.ReferencedAssemblies.Add("System.Core.dll");
            // The source opens with "using DAL;", which only compiles when DAL.dll is referenced.
            param.ReferencedAssemblies.Add("DAL.dll");
            param.IncludeDebugInformation = false;
            CompilerResults result = provider.CompileAssemblyFromSource(param,
                       @"
                using System;
                using DAL;
                using System.CodeDom.Compiler;
                using System.Collections.Generic;
                using System.Linq;
                using System.Reflection;
                using System.Text;
                using System.Threading.Tasks;
                namespace DynamicFilter
                {
                    public static class FilterClass
                    {
                        public static void DynamicMethod(string name)
                        {
                            Console.WriteLine(""Hello, world!  "" + name);
                        }
                    }
                }");
            // After errors are printed and a line is read, the method returns, since there is no
            // CompiledAssembly to run.
            if (result.Errors.Count > 0)
            {
                // Each error is written with a blank line after it, so multi-line messages stay
                // apart.
                foreach (CompilerError error in result.Errors)
                {
                    Console.WriteLine(" {0}", error.ToString());
                    Console.WriteLine();
                }
                Console.WriteLine("Press Any Key....");
                Console.ReadLine();
                return;
            }

            var asm = result.CompiledAssembly;

            // The type and method names here must match the namespace, class and method declared
            // in the source string, or the lookup finds nothing.
            var method = asm.GetType("DynamicFilter.FilterClass").GetMethod("DynamicMethod");

            // The method is static, so no target object is passed; the array holds the single
            // string argument.
            method.Invoke(null, new object[] { "Alex" });
        }


        /// <summary>
        /// Compiles a fixed filter into an in-memory assembly on the first call and returns the
        /// filtered query, or null when it does not compile; the compiled method takes and returns
        /// IQueryable&lt;Task&gt; of ProjectManager.Cmn, so the input is passed to it as is and the
        /// result is cast back.
        /// </summary>
        public IQueryable<Task> GetTestQueryableByCompile(IQueryable<Task> input)
        {
            // Once a filter is cached, later calls invoke it directly and skip both the provider
            // and compilation.
            if (compiledFilter != null)
                return (IQueryable<Task>)compiledFilter.Invoke(null, new object[] { input });
            CodeDomProvider provider = CodeDomProvider.CreateProvider("C#");
            CompilerParameters param = new CompilerParameters();
            param.GenerateInMemory = true;
            param.ReferencedAssemblies.Add("System.dll");
            param.ReferencedAssemblies.Add("System.Core.dll");
            param.ReferencedAssemblies.Add("DAL.dll");
            // The generated source names ProjectManager.Cmn.Task, so this assembly must be
            // referenced for the filter to compile.
            param.ReferencedAssemblies.Add("ProjectManager.Cmn.dll");
            param.ReferencedAssemblies.Add("Tools.Cmn.dll");
            param.IncludeDebugInformation = false;
            CompilerResults result = provider.CompileAssemblyFromSource(param,
                       @"
                using System;
                using DAL;
                using System.CodeDom.Compiler;
                using System.Collections.Generic;
                using System.Linq;
                using System.Reflection;
                using System.Text;
                using System.Threading.Tasks;
                namespace DynamicFilter
                {
                    public static class FilterClass
                    {
                        public static IQueryable<ProjectManager.Cmn.Task> GetTestQueryable(IQueryable<ProjectManager.Cmn.Task> input)
                        {
                            return input.Where(task => task.Id > 193986);
                        }
                    }
                }");
            // On errors, null is returned and nothing is cached.
            if (result.Errors.Count > 0)
            {
                foreach (CompilerError error in result.Errors)
                {
                    Console.WriteLine(" {0}", error.ToString());
                    Console.WriteLine();
                }
                Console.WriteLine("Press Any Key....");
                Console.ReadLine();
                return null;
            }

            var asm = result.CompiledAssembly;

            // The chained assignment stores the MethodInfo in the static cache and in the local in
            // one step.
            var method = compiledFilter = asm.GetType("DynamicFilter.FilterClass").GetMethod("GetTestQueryable");

            // The returned query keeps tasks whose Id is greater than 193986, so Id 193987 passes
            // and 193986 is dropped.
            return (IQueryable<Task>)method.Invoke(null, new object[] { input });
        }

    }
}
