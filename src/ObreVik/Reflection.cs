/*
 * Wraps Type.IsSubclassOf; a type is not counted as its own subclass.
 */
using System;

namespace ObreVik
{
    public static class Reflection
    {
        public static bool TypeIsSubclassOf(Type a_SubClass, Type a_Type)
        {
            return a_SubClass.IsSubclassOf(a_Type);
        }
    }

}
