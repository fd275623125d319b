// Stand-in for Microsoft's JScript .NET engine (Microsoft.JScript.dll), which no registry serves:
// evaluation of script text, and the script functions it gives back.
using Acornima.Ast;
using Jint;
using Microsoft.JScript.Vsa;
using System.Linq;

namespace Microsoft.JScript
{
    public static class Eval
    {
        public static object JScriptEvaluate(object source, VsaEngine engine)
        {
            var script = Engine.PrepareScript(source.ToString());
            var result = engine.Jint.Evaluate(script);
            // A script that ends in a var declaration completes with its last declared variable.
            var declaration = script.Program.Body.LastOrDefault() as VariableDeclaration;
            var variable = declaration == null ? null : declaration.Declarations.Last().Id as Identifier;
            if (variable != null)
                result = engine.Jint.Evaluate(variable.Name);
            return engine.ToClr(result);
        }
    }

    public class ScriptFunction
    {
        private readonly VsaEngine _engine;
        internal readonly Jint.Native.Function.Function Function;

        internal ScriptFunction(VsaEngine engine, Jint.Native.Function.Function function)
        {
            _engine = engine;
            Function = function;
        }

        public object Invoke(object thisob, params object[] args)
        {
            // While the function runs, names it does not hold resolve through thisob.
            _engine.PushScriptObject((ScriptObject)thisob);
            try
            {
                return _engine.ToClr(_engine.Jint.Call(Function, args.Select(_engine.ToScript).ToArray()));
            }
            finally
            {
                _engine.PopScriptObject();
            }
        }
    }
}
