using System;

namespace Telvovan.JSShell
{
    /// <summary>
    /// Identifies a method as Shell Operation
    /// Shell Operations is any functionality we need to export so we can use from shell
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ShellOperationAttribute: Attribute
    {

    }
}
