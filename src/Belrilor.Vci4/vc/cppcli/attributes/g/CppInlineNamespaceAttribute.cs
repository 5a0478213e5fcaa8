/*
 * Assembly-only attribute allowed many times; the constructor ignores its name, which remains
 * readable only from metadata.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using Microsoft.Win32.SafeHandles;

namespace vc.cppcli.attributes.g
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
