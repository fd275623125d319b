using System;
using System.Collections.Generic;

namespace Telvovan.JSShell.Example
{
    /// <summary>
    /// The example's shell: scripts call print(value) to write a line.
    /// </summary>
    public class ConsoleShell : Shell
    {
        [ShellOperation]
        public void print(object value)
        {
            Console.WriteLine(value);
        }
    }

    /// <summary>
    /// A script console: each line of standard input is evaluated and its result printed. The
    /// lines read so far are the host global "history".
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // The host step that machine.config does on the .NET Framework.
            Microsoft.JScript.CodeDomRegistration.Register();
            var factory = new ShellFactory<ConsoleShell>();
            factory.AddImport("System.Text");
            var history = new List<string>();
            using (var shell = factory.CreateShell())
            {
                shell.OpenShell();
                shell.AddGlobalObject("history", history);
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    history.Add(line);
                    try
                    {
                        Console.WriteLine(shell.Eval(line));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.GetType().Name + ": " + ex.Message);
                    }
                }
            }
        }
    }
}
