using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;

/// <summary>
/// Runs a test in a fresh load of the game and the engine stand-in, as a new process would:
/// the game keeps its state in static singletons.
/// </summary>
static class Sandbox
{
    class Context : AssemblyLoadContext
    {
        public Context() : base("sandbox", true)
        {
        }

        protected override Assembly Load(AssemblyName name)
        {
            string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
            return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
        }
    }

    /// <summary>Outside a sandbox: runs the calling test method (with its argument) in a new one and returns true.</summary>
    public static bool Enter(object test, string argument = null, [CallerMemberName] string method = "")
    {
        if (AssemblyLoadContext.GetLoadContext(typeof(Sandbox).Assembly).Name == "sandbox")
        {
            return false;
        }
        Run(test, method, argument == null ? new object[0] : new object[] { argument });
        return true;
    }

    /// <summary>Runs test.method(args) in a new sandbox; args must be plain values.</summary>
    public static void Run(object test, string method, params object[] args)
    {
        Context context = new Context();
        try
        {
            using (context.EnterContextualReflection())
            {
                Type type = context.LoadFromAssemblyPath(typeof(Sandbox).Assembly.Location).GetType(test.GetType().FullName);
                type.GetMethod(method).Invoke(Activator.CreateInstance(type), args);
            }
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
        }
        finally
        {
            context.Unload();
        }
    }
}
