/*
 * Declares a marker attribute, usable at most once per method and not inherited by overrides.
 */
using System;

namespace OneOf
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    internal sealed class GenerateOneOfAttribute : Attribute
    {
        public GenerateOneOfAttribute()
        {
            
        }
    }
}
