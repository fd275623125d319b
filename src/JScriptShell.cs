/*
 * Runs JScript source against a VsaEngine behind the IShell contract. OpenShell gets the engine
 * through reflection and wraps the engine's main scope in a ShellScope. That ShellScope keeps its
 * own name-to-field map, so globals from AddGlobalObject and methods marked with
 * ShellOperationAttribute resolve by name. Eval pushes that scope for each evaluation and pops it
 * afterwards. Engine and Scope are assigned only in OpenShell, so the other members need it to
 * have run first.
 */
using Microsoft.JScript;
using Microsoft.JScript.Vsa;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Telvovan.JSShell
{
    public class Shell : IShell
    {
        /// <summary>
        /// Doubled braces become literal braces, and {0} receives the handler body. For example,
        /// "log(e)" becomes "{ log(e); }" inside a function taking sender and e.
        /// </summary>
        private const string StrEventHandlerBody =
@"
  var __anonymous_Handler = function(sender, e)
  {{
    {0};
  }}
";

        private VsaEngine Engine { get; set; }
        private ShellScope Scope { get; set; }
        public bool Running { get; private set; }
        private bool Closed { get; set; }

        /// <summary>
        /// Scope is null until OpenShell runs, and this method does not check Running.
        /// </summary>
        public void AddGlobalObject(string name, object value)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("'name' cannot be null nor empty");
            if (Scope.HasField(name))
                throw new DuplicatedGlobalObjectException(name);
            Scope.CreateField(name, value);
        }

        public object Eval(string source)
        {
            if (!Running)
                throw new ShellNotRunningException();
            // Pushing Scope makes unqualified names resolve through ShellScope.GetMember. The
            // finally block pops it even when evaluation throws, which keeps the engine's scope
            // stack balanced for later calls.
            Engine.PushScriptObject(Scope);
            try
            {
                return Microsoft.JScript.Eval.JScriptEvaluate(source, Engine);
            }
            finally
            {
                Engine.PopScriptObject();
            }
        }

        public virtual EventHandler<TEventArgs> CreateEventHandler<TEventArgs>(string functionBody)
            where TEventArgs : EventArgs
        {
            var function = Eval(string.Format(StrEventHandlerBody, functionBody)) as ScriptFunction;
            if(function == null)
                throw new BadHandlerException();
            // The delegate captures the function and Scope, passes sender and e as the two JScript
            // arguments, and discards any return value.
            return delegate(object sender, TEventArgs e)
                {
                    function.Invoke(Scope, new[] { sender, e });
                };
        }

        public void OpenShell()
        {
            if (Running)
                throw new ShellAlreadyRunningException();
            // Shell declares no GetEngine, so the runtime type must provide a non-public instance
            // method of that name. Otherwise GetMethod returns null and the Invoke call fails.
            var mtdGetEngine = GetType().GetMethod("GetEngine", BindingFlags.NonPublic | BindingFlags.Instance);
            Engine = (VsaEngine) mtdGetEngine.Invoke(this, new object[0]);
            Scope = new ShellScope(this, Engine.GetMainScope());
            Running = true;
        }

        /// <summary>
        /// Only Running gates Eval and OpenShell, so after this call the shell can be opened again,
        /// which repeats the engine lookup and builds a new ShellScope. Closed is never reset.
        /// </summary>
        public void CloseShell()
        {
            Running = false;
            if (Closed)
                return;
            Closed = true;
        }
        public void Dispose()
        {
            CloseShell();
            // Engine is only assigned by OpenShell; a shell that never opened has none to close.
            if (Engine != null)
                Engine.Close();
        }
    }

    /// <summary>
    /// A BlockScope named from a new GUID and given a random id. Every field it creates is recorded
    /// in _dicMembers, so GetMember answers those names directly and passes all other names to the
    /// base scope.
    /// </summary>
    internal class ShellScope : BlockScope
    {
        private const string StrFunctionCallFormat = "{0}.{1};";

        /// <summary>
        /// Default Guid text has hyphens between its five hex groups. This pattern turns those
        /// hyphens, and any braces, into underscores.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex RexGuidCleaner
            = new System.Text.RegularExpressions.Regex(@"[{}-]",
            System.Text.RegularExpressions.RegexOptions.Compiled);

        private static readonly Random RndIdGenerator = new Random();

        private static string CreateScopeName()
        {
            string strGuid = Guid.NewGuid().ToString();
            return RexGuidCleaner.Replace(strGuid, "_");
        }

        private static int CreateScopeId()
        {
            // Yields 100 through int.MaxValue - 1.
            return RndIdGenerator.Next(100, int.MaxValue);
        }

        private IShell Target { get; set; }
        private string ScopeName { get; set; }
        public int ScopeId { get; set; }
        /// <summary>
        /// The "__this" prefix keeps the name a valid identifier even when the GUID text starts
        /// with a digit.
        /// </summary>
        private string ShellReference { get { return "__this" + ScopeName; } }
        private readonly Dictionary<string, FieldInfo> _dicMembers
            = new Dictionary<string, FieldInfo>();

        /// <summary>
        /// CreateFields runs last because it reads Target and ScopeName, which are assigned just
        /// before it.
        /// </summary>
        private ShellScope(IShell shell, ScriptObject parent,
            string scopeName, int scopeId)
            : base(parent, scopeName, scopeId)
        {
            ScopeName = scopeName;
            ScopeId = scopeId;
            Target = shell;
            CreateFields();
        }

        public ShellScope(IShell shell, ScriptObject parent)
            : this(shell, parent, CreateScopeName(),
            CreateScopeId())
        {
        }

        private void CreateFields()
        {
            // Registered first because CreateFunction evaluates member access on this name.
            CreateField(ShellReference, FieldAttributes.Public, Target);
            // GetMethods returns public methods only. Two marked overloads share a name, so the
            // second CreateField call throws DuplicatedGlobalObjectException.
            var query = from x in Target.GetType().GetMethods()
                        where x.GetCustomAttributes(typeof(ShellOperationAttribute), false).Any()
                        select x;

            foreach (var function in query)
            {
                CreateField(function.Name, FieldAttributes.Public, CreateFunction(function));
            }
        }

        /// <summary>
        /// Evaluates text such as "__this&lt;scopename&gt;.Ping;" with this scope pushed. The
        /// resulting method value is cast to ScriptFunction, and the scope is popped even on
        /// failure.
        /// </summary>
        private ScriptFunction CreateFunction(MethodInfo member)
        {
            try
            {
                engine.PushScriptObject(this);
                return (ScriptFunction)Microsoft.JScript.Eval.JScriptEvaluate(
                    string.Format(StrFunctionCallFormat, ShellReference, member.Name), engine);
            }
            finally
            {
                engine.PopScriptObject();    
            }
        }

        public bool HasField(string name)
        {
            return _dicMembers.ContainsKey(name);
        }

        public void CreateField(string name, object value)
        {
            CreateField(name, FieldAttributes.Public, value);
        }

        /// <summary>
        /// Every field this scope creates passes through here, including the shell reference and
        /// operation functions. Recording each one gives GetMember its lookup and rejects
        /// duplicates.
        /// </summary>
        protected override JSVariableField CreateField(string name,
            FieldAttributes attributeFlags, object value)
        {
            if(_dicMembers.ContainsKey(name))
                throw new DuplicatedGlobalObjectException(name);
            var field = base.CreateField(name, attributeFlags, value);
            _dicMembers.Add(name, field);
            return field;
        }

        /// <summary>
        /// Returns a one-element array holding the recorded field for known names.
        /// </summary>
        public override MemberInfo[] GetMember(string name, BindingFlags bindingAttr)
        {
            if (!_dicMembers.ContainsKey(name))
                return base.GetMember(name, bindingAttr);
            return new MemberInfo[] { _dicMembers[name] };
        }
    }
}
