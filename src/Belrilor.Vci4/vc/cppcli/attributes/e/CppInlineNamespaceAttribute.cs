/*
 * Repeatable assembly attribute with an empty constructor, so the name argument exists only in
 * assembly metadata.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using Microsoft.Win32.SafeHandles;

namespace vc.cppcli.attributes.e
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
