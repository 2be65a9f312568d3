using System;
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;
using System.IO;

namespace ContextByPython
{
    public class MyPythonContextGen
    {
        /// <summary>
        /// Created on the first GetContext call and reused afterwards, though every call re-reads
        /// the script into a fresh scope.
        /// </summary>
        ScriptEngine engine;
        public object GetContext()
        {
            if(engine==null)
                engine = Python.CreateEngine();
            dynamic context;
            // The path is relative to the working directory, and this read sits outside the try,
            // so a missing file throws to the caller instead of returning null.
            ScriptSource source = engine.CreateScriptSourceFromString(File.ReadAllText("MyScriptTestFile.txt"));
            ScriptScope scope = engine.CreateScope();
            try
            {
                source.Execute(scope);
                context = scope.GetVariable("MyClass");
                // Calling the Python class creates an instance of it; an error while running the
                // script, looking up the name or constructing prints its message and returns null.
                return context();
            }
            catch (Exception e) { Console.WriteLine(" {0}", e.Message); return null; }
        }
    }
}
