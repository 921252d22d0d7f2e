/*
 * net48 lacks this attribute type; the C# compiler recognises it by name and runs the marked
 * method when the assembly loads (Module.Initialize in XmlLogger.cs).
 */
namespace System.Runtime.CompilerServices
{
    /// <summary>
    ///   Marks a method that runs as the module initializer.
    ///   </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
