using System;

namespace ZalriLio.Shared.Utils.SmartAssembly
{
    /// <summary>
    /// Marker attribute for the build tool; it has no runtime behaviour here.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method)]
    public sealed class DoNotCaptureVariablesAttribute : Attribute
    {
        public DoNotCaptureVariablesAttribute()
        {
        }
    }
}

namespace SmartAssembly.Attributes
{
    // excludes all members in type from variable capturing
    // when -cv switch is specified
    [DoNotObfuscate, DoNotPrune, AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
    public sealed class DoNotCaptureFieldsAttribute : Attribute
    {
        public DoNotCaptureFieldsAttribute()
        {
        }
    }


    // exclude specified type or all types within specified
    // namespace (and its sub-namespaces) from "seal classes"
    // renaming, when -sct or -scn switch is specified.
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DoNotSealTypeAttribute : Attribute
    {
        public DoNotSealTypeAttribute()
        {
        }
    }


    // Mark the container as:
    // - Reporting exception
    // when -re switch is specified.
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ReportExceptionAttribute : Attribute
    {
        public ReportExceptionAttribute()
        {
        }
    }


    // to enable control flow obfuscation
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method)]
    public sealed class ObfuscateControlFlowAttribute : Attribute
    {
        public ObfuscateControlFlowAttribute()
        {
        }
    }


    // to exclude type from control flow obfuscation
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method)]
    public sealed class DoNotObfuscateControlFlowAttribute : Attribute
    {
        public DoNotObfuscateControlFlowAttribute()
        {
        }
    }


    // to encode string within container.
    // when -ese switch is enabled
    // see also string-encoding
    // NOTE: This attribute is supported for 1.x but obsolete for 2.0. You should encode all string but exclude the string with DoNotObfuscateStringAttribute. This gives better protection and focus. If you really need to use EncodeStringsAttribute please review the string encoding documentation and US2.0 Release Notes.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method)]
	public sealed class EncodeStringsAttribute : Attribute
	{
		public EncodeStringsAttribute()
		{
		}
	}
}
