/*
 * Defines the exceptions the shell and its factory throw for shell-state misuse, rejected input
 * and failed shell compilation. Each type has the same four constructors: parameterless, message,
 * message plus inner exception, and the protected serialization constructor that pairs with
 * [Serializable]. The first three derive from InvalidOperationException, so a caller catching that
 * base type also catches them. The other four derive directly from Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Telvovan.JSShell
{
    [Serializable]
    public class ShellClosedException : InvalidOperationException
    {
        public ShellClosedException() { }
        public ShellClosedException(string message) : base(message) { }
        public ShellClosedException(string message, Exception inner) : base(message, inner) { }
        protected ShellClosedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Thrown by Shell.OpenShell when Running is already true.
    /// </summary>
    [Serializable]
    public class ShellAlreadyRunningException : InvalidOperationException
    {
        public ShellAlreadyRunningException() { }
        public ShellAlreadyRunningException(string message) : base(message) { }
        public ShellAlreadyRunningException(string message, Exception inner) : base(message, inner) { }
        protected ShellAlreadyRunningException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Thrown by Shell.Eval, and so by CreateEventHandler, whenever Running is false: before
    /// OpenShell or after CloseShell.
    /// </summary>
    [Serializable]
    public class ShellNotRunningException : InvalidOperationException
    {
        public ShellNotRunningException() { }
        public ShellNotRunningException(string message) : base(message) { }
        public ShellNotRunningException(string message, Exception inner) : base(message, inner) { }
        protected ShellNotRunningException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Thrown by ShellFactory.AddImport, carrying the rejected import text as its message.
    /// </summary>
    [Serializable]
    public class ImportFormatException : Exception
    {
        public ImportFormatException() { }
        public ImportFormatException(string message) : base(message) { }
        public ImportFormatException(string message, Exception inner) : base(message, inner) { }
        protected ImportFormatException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Thrown by Shell.CreateEventHandler when evaluating the wrapped body does not yield a
    /// ScriptFunction.
    /// </summary>
    [Serializable]
    public class BadHandlerException : Exception
    {
        public BadHandlerException() { }
        public BadHandlerException(string message) : base(message) { }
        public BadHandlerException(string message, Exception inner) : base(message, inner) { }
        protected BadHandlerException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Carries the clashing name as its message. It is raised by Shell.AddGlobalObject and by
    /// ShellScope.CreateField, so names already taken by shell operations or the shell reference
    /// clash as well.
    /// </summary>
    [Serializable]
    public class DuplicatedGlobalObjectException : Exception
    {
        public DuplicatedGlobalObjectException() { }
        public DuplicatedGlobalObjectException(string message) : base(message) { }
        public DuplicatedGlobalObjectException(string message, Exception inner) : base(message, inner) { }
        protected DuplicatedGlobalObjectException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Thrown by ShellFactory.CreateShell when the generated JScript subclass fails to compile.
    /// </summary>
    [Serializable]
    public class CriticalException : Exception
    {
        public CriticalException() { }
        public CriticalException(string message) : base(message) { }
        public CriticalException(string message, Exception inner) : base(message, inner) { }
        protected CriticalException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
