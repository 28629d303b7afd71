/*
 * Declares a marker attribute with no data, allowed at most once per class.
 */
using System;

namespace OneOf
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    internal sealed class GenerateOneOfAttribute : Attribute
    {
        public GenerateOneOfAttribute() { }
    }
}
