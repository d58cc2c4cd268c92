// Stand-in for the Unity engine: [RequireComponent], the components a script expects beside it.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponentAttribute : Attribute
    {
        internal readonly Type type;

        public RequireComponentAttribute(Type requiredComponent) { type = requiredComponent; }
    }
}
