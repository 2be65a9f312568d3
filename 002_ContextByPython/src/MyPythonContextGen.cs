using System;
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;
using System.IO;

namespace ContextByPython
{
    public class MyPythonContextGen
    {
        ScriptEngine engine;
        public object GetContext()
        {
            if(engine==null)
                engine = Python.CreateEngine();
            object ret;
            dynamic context;
            // The file is read relative to the working directory, outside the try, so a missing
            // file throws.
            Microsoft.Scripting.Hosting.ScriptSource source = engine.CreateScriptSourceFromString(File.ReadAllText("MyScriptTestFile.txt"));
            Microsoft.Scripting.Hosting.ScriptScope scope = engine.CreateScope();
            try
            {
                source.Execute(scope);
                context = scope.GetVariable("MyClass");
                ret = context();
                return ret;
            }
            catch (Exception e) { Console.WriteLine(" {0}", e.Message); return null; }
        }
    }
}
