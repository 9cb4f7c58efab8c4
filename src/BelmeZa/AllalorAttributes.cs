using System;

namespace BelmeZa
{
    /// <summary>
    /// Marks a manager class. Metadata only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AllalorManagerAttribute : Attribute
    {
    }

    /// <summary>
    /// Names the inspector entry of a screen class. Metadata only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AllalorInspectorAttribute : Attribute
    {
        public bool sIsUniqueStack0 { get; set; }

        public bool sDisplayOnlyNativeCall { get; set; }

        public AllalorInspectorAttribute(string aPath)
        {
        }
    }
}
