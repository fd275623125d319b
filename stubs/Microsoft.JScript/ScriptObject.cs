// Stand-in for Microsoft's JScript .NET engine (Microsoft.JScript.dll), which no registry serves:
// the scopes that a script's names resolve through when the script itself does not hold them.
using Microsoft.JScript.Vsa;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Microsoft.JScript
{
    public abstract class ScriptObject
    {
        public VsaEngine engine;
        private readonly ScriptObject _parent;

        protected ScriptObject(ScriptObject parent)
        {
            _parent = parent;
            if (parent != null)
                engine = parent.engine;
        }

        public virtual MemberInfo[] GetMember(string name, BindingFlags bindingAttr)
        {
            // A name this object does not hold is asked of its parent.
            return _parent == null ? new MemberInfo[0] : _parent.GetMember(name, bindingAttr);
        }
    }

    public class BlockScope : ScriptObject
    {
        private readonly Dictionary<string, JSVariableField> _fields
            = new Dictionary<string, JSVariableField>();

        /// <summary>
        /// The name and scopeId arguments are ignored in this stub, while Microsoft's BlockScope
        /// keeps them.
        /// </summary>
        public BlockScope(ScriptObject parent, string name, int scopeId)
            : base(parent)
        {
        }

        protected virtual JSVariableField CreateField(string name,
            FieldAttributes attributeFlags, object value)
        {
            var field = new JSVariableField(name, attributeFlags, value);
            _fields[name] = field;
            return field;
        }

        /// <summary>
        /// This stub ignores bindingAttr and looks names up only among fields made by CreateField,
        /// then in the parent.
        /// </summary>
        public override MemberInfo[] GetMember(string name, BindingFlags bindingAttr)
        {
            JSVariableField field;
            if (_fields.TryGetValue(name, out field))
                return new MemberInfo[] { field };
            return base.GetMember(name, bindingAttr);
        }
    }

    /// <summary>
    /// An engine's main scope: a simple name is the public type of that name in an imported
    /// namespace of a referenced assembly.
    /// </summary>
    internal class GlobalScope : ScriptObject
    {
        private readonly Assembly[] _references;
        private readonly string[] _imports;

        public GlobalScope(VsaEngine engine, Assembly[] references, string[] imports)
            : base(null)
        {
            this.engine = engine;
            _references = references;
            _imports = imports;
        }

        public override MemberInfo[] GetMember(string name, BindingFlags bindingAttr)
        {
            return (from import in _imports
                    from reference in _references
                    let type = reference.GetType(import + "." + name)
                    where type != null && type.IsPublic
                    select (MemberInfo)type).Take(1).ToArray();
        }
    }

    public class JSVariableField : FieldInfo
    {
        private readonly string _name;
        private readonly FieldAttributes _attributes;
        private object _value;

        internal JSVariableField(string name, FieldAttributes attributes, object value)
        {
            _name = name;
            _attributes = attributes;
            _value = value;
        }

        public override string Name { get { return _name; } }
        public override FieldAttributes Attributes { get { return _attributes; } }
        public override Type FieldType { get { return typeof(object); } }
        public override Type DeclaringType { get { return null; } }
        public override Type ReflectedType { get { return null; } }
        public override RuntimeFieldHandle FieldHandle { get { throw new NotSupportedException(); } }

        public override object GetValue(object obj)
        {
            return _value;
        }

        public override void SetValue(object obj, object value, BindingFlags invokeAttr,
            Binder binder, CultureInfo culture)
        {
            _value = value;
        }

        public override object[] GetCustomAttributes(bool inherit) { return new object[0]; }
        public override object[] GetCustomAttributes(Type attributeType, bool inherit) { return new object[0]; }
        public override bool IsDefined(Type attributeType, bool inherit) { return false; }
    }
}
