// Stand-in for Microsoft's JScript .NET engine (Microsoft.JScript.dll), which no registry serves:
// the engine, which hands the scripts to a Jint engine of its own.
using Jint;
using Jint.Native;
using Jint.Native.Function;
using Jint.Native.Object;
using Jint.Runtime.Descriptors;
using Jint.Runtime.Interop;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Microsoft.JScript.Vsa
{
    public class VsaEngine
    {
        internal readonly Engine Jint = new Engine();
        private readonly Stack<ScriptObject> _scopes = new Stack<ScriptObject>();
        private readonly ScriptObject _mainScope;

        private VsaEngine(string references, string imports)
        {
            _mainScope = new GlobalScope(this,
                JScriptCodeProvider.LoadReferences(references.Split('\n')), imports.Split('\n'));
            Jint.Global.Prototype = new ScopeLookup(this);
        }

        /// <summary>
        /// Called by GetEngine of each class that JScriptCodeProvider compiles, with that
        /// compilation's references and imports, each list joined by new lines.
        /// </summary>
        public static VsaEngine CreateEngine(string references, string imports)
        {
            return new VsaEngine(references, imports);
        }

        public ScriptObject GetMainScope()
        {
            return _mainScope;
        }

        public void PushScriptObject(ScriptObject obj)
        {
            _scopes.Push(obj);
        }

        public ScriptObject PopScriptObject()
        {
            return _scopes.Pop();
        }

        public void Close()
        {
            Jint.Dispose();
        }

        internal JsValue ToScript(object value)
        {
            var function = value as ScriptFunction;
            return function != null ? function.Function : JsValue.FromObject(Jint, value);
        }

        internal object ToClr(JsValue value)
        {
            var function = value as Function;
            return function != null ? new ScriptFunction(this, function) : value.ToObject();
        }

        /// <summary>
        /// Set under Jint's global object, so a name that the script does not hold is asked of
        /// the scope on top of the pushed stack, or of the main scope.
        /// </summary>
        private class ScopeLookup : ObjectInstance
        {
            private readonly VsaEngine _owner;

            public ScopeLookup(VsaEngine engine)
                : base(engine.Jint)
            {
                _owner = engine;
                Prototype = engine.Jint.Global.Prototype;
            }

            public override PropertyDescriptor GetOwnProperty(JsValue property)
            {
                var scope = _owner._scopes.Count > 0 ? _owner._scopes.Peek() : _owner._mainScope;
                var member = property.IsString()
                    ? scope.GetMember(property.ToString(), BindingFlags.Public).FirstOrDefault()
                    : null;
                var field = member as FieldInfo;
                var type = member as System.Type;
                var value = field != null ? _owner.ToScript(field.GetValue(scope))
                    : type != null ? TypeReference.CreateTypeReference(_owner.Jint, type) : null;
                return value == null ? PropertyDescriptor.Undefined
                    : new PropertyDescriptor(value, PropertyFlag.ConfigurableEnumerableWritable);
            }
        }
    }
}
