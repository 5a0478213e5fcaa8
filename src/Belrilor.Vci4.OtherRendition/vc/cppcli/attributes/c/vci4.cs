/*
 * Declares assembly-level marker attributes, a char8 marker type, and exception types for native
 * module load failures. Each attribute class takes one string and discards it, so applying one
 * records only its presence and argument in metadata. ModuleLoadExceptionHandlerException pairs a
 * primary failure, kept as InnerException, with a secondary one, kept in NestedException. It
 * writes both into ToString through one format string, and GetObjectData and the deserializing
 * constructor round-trip NestedException under a shared key. The only instance state in the file
 * is the nested exception field.
 */
using System;

namespace vc.cppcli.attributes.c
{
    /// <summary>
    /// Marker attribute that may appear many times on the assembly; the constructor ignores its
    /// value and it has no effect at run time.
    /// </summary>
    [global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        /// <summary>
        /// The argument is accepted so the attribute can be written with a string, but it is not
        /// stored, so nothing can read it back from an instance.
        /// </summary>
        public CppInlineNamespaceAttribute(string value)
        {
        }
    }
}

namespace vc.cppcli.attributes.d
{
    /// <summary>
    /// Same shape as the attribute above. The class name repeats in each namespace, so only the
    /// namespace used at the application site tells these apart.
    /// </summary>
    [global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string value)
        {
        }
    }
}

namespace vc.cppcli.attributes.e
{
    [global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string value)
        {
        }
    }
}

namespace vc.cppcli.attributes.f
{
    [global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string value)
        {
        }
    }
}

namespace vc.cppcli.attributes.g
{
    [global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string value)
        {
        }
    }
}

namespace vc.cppcli.attributes.h
{
    [global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string value)
        {
        }
    }
}

namespace vc.cppcli.attributes.i
{
    [global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string value)
        {
        }
    }
}

namespace vc.cppcli.attributes.j
{
    [global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string value)
        {
        }
    }
}

namespace vc.cppcli.attributes.k
{
    [global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string value)
        {
        }
    }
}

namespace vc.cppcli.attributes.m
{
    [global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string value)
        {
        }
    }
}

namespace vc.cppcli.attributes.o
{
    [global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string value)
        {
        }
    }
}

namespace vc.cppcli.attributes.p
{
    [global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string value)
        {
        }
    }
}

namespace vc.cppcli.attributes.r
{
    [global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string value)
        {
        }
    }
}

namespace vc.cppcli.attributes.u
{
    [global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string value)
        {
        }
    }
}

namespace vc.cppcli.attributes.x
{
    [global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string value)
        {
        }
    }
}

namespace vc.cppcli.attributes.y
{
    [global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string value)
        {
        }
    }
}

namespace vc.cppcli.attributes.z
{
    [global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string value)
        {
        }
    }
}

namespace vc.cppcli.attributes.aa
{
    [global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string value)
        {
        }
    }
}

namespace vc.cppcli.attributes.ab
{
    [global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string value)
        {
        }
    }
}

namespace vc.cppcli.attributes.ac
{
    [global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string value)
        {
        }
    }
}

namespace vc.cppcli.attributes.q
{
    [global::System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string value)
        {
        }
    }
}

namespace vc.cppcli.modopts
{
    /// <summary>
    /// Type used only as a marker; it has no members beyond an empty constructor.
    /// </summary>
    internal class IsChar8_t
    {
        /// <summary>
        /// Empty constructor with no fields to set; the type matters only as a marker.
        /// </summary>
        public IsChar8_t()
        {
        }
    }
}

namespace CrtImplementationDetails
{
    /// <summary>
    /// General exception type of the runtime support code; it adds nothing to System.Exception
    /// beyond the constructors.
    /// </summary>
    [global::System.Serializable]
    internal class Exception : System.Exception
    {
        /// <summary>
        /// The message passes straight to System.Exception, which returns it through Message.
        /// </summary>
        public Exception(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The inner exception becomes InnerException on the base, so the cause stays reachable
        /// when this is caught.
        /// </summary>
        public Exception(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Needed for a Serializable exception type to be rebuilt; the base constructor restores
        /// Message and InnerException from info.
        /// </summary>
        protected Exception(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Thrown when a native module fails to load. Nested is the prefix text used when a second
    /// failure follows the first.
    /// </summary>
    [global::System.Serializable]
    internal class ModuleLoadException : System.Exception
    {
        /// <summary>
        /// Because this is a const, its text is compiled into each place that uses Nested, not read
        /// at run time.
        /// </summary>
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        public ModuleLoadException(string message)
            : base(message)
        {
        }

        public ModuleLoadException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        protected ModuleLoadException(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Carries two failures: the primary one as InnerException and the one raised while handling it
    /// as NestedException.
    /// </summary>
    [global::System.Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// The message and primary failure go to the base constructor, so Message and
        /// InnerException hold them; only the nested failure needs storage here.
        /// </summary>
        public ModuleLoadExceptionHandlerException(string message, System.Exception innerException, System.Exception nestedException)
            : base(message, innerException)
        {
            // Assigned through the property, so a null nestedException is kept as null and later
            // prints as empty text.
            NestedException = nestedException;
        }

        /// <summary>
        /// Settable after construction. ToString and GetObjectData read the current value, so a
        /// replacement shows up in both.
        /// </summary>
        public System.Exception NestedException
        {
            get { return m_nestedException; }
            set { m_nestedException = value; }
        }

        /// <summary>
        /// Missing inner or nested exceptions print as empty text, so ToString never fails on null.
        /// </summary>
        public override string ToString()
        {
            string innerText = InnerException != null ? InnerException.ToString() : string.Empty;
            string nestedText = NestedException != null ? NestedException.ToString() : string.Empty;
            // GetType() formats as the full type name. For example, Message "load failed", a
            // primary exception and a null nested exception give a newline, then
            // "CrtImplementationDetails.ModuleLoadExceptionHandlerException: load failed". The
            // primary text follows between its start and end markers, and an empty block sits
            // between the nested markers.
            string text = string.Format(formatString, GetType(), Message ?? string.Empty, innerText, nestedText);
            // Keeps this instance reachable until formatting is done, so it cannot be collected
            // while its properties are still being read.
            global::System.GC.KeepAlive(this);
            return text;
        }

        /// <summary>
        /// The nested exception is stored under its own key so it survives serialization; the
        /// deserializing constructor reads that same key back.
        /// </summary>
        [global::System.Security.SecurityCritical]
        public override void GetObjectData(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
        {
            // The base call comes first and stores the standard exception fields, including
            // Message and InnerException. The nested exception is then added beside them under its
            // own key.
            base.GetObjectData(info, context);
            // The declared type is System.Exception, which matches the type the deserializing
            // constructor passes to GetValue for the same key.
            info.AddValue("NestedException", NestedException, typeof(System.Exception));
            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Must use the same "NestedException" key and type that GetObjectData writes, or restoring
        /// the object fails.
        /// </summary>
        protected ModuleLoadExceptionHandlerException(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            // GetValue returns object, so the cast back to System.Exception is required; the value
            // goes through the property setter like in the public constructor.
            NestedException = (System.Exception)info.GetValue("NestedException", typeof(System.Exception));
            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Arguments: 0 type, 1 message, 2 primary exception text, 3 nested exception text.
        /// </summary>
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";
        /// <summary>
        /// Backing store for NestedException; it is read and written only through that property,
        /// which serialization also uses.
        /// </summary>
        private System.Exception m_nestedException;
    }
}
