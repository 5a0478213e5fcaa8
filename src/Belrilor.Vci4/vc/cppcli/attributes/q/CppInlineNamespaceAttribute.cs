/*
 * Repeatable assembly attribute with an empty constructor; the name argument is kept only in
 * assembly metadata.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using Microsoft.Win32.SafeHandles;

namespace vc.cppcli.attributes.q
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    class CppInlineNamespaceAttribute
        : Attribute
    {
        public CppInlineNamespaceAttribute(string name)
        {
        }
    }
}
