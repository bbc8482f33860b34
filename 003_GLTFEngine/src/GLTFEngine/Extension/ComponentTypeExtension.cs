/*
 * Maps each ComponentType to the size of one component in bytes: 1 for the byte kinds, 2 for the
 * short kinds, and 4 for unsigned int and float.
 */
using System;
using GLTFEngine.Enums;

namespace GLTFEngine.Extension
{
    public static class ComponentTypeExtension
    {
        public static int GetCountOfByte(this ComponentType componentType)
        {
            switch (componentType)
            {
                case ComponentType.BYTE:
                case ComponentType.UNSIGNED_BYTE:
                    return 1;

                case ComponentType.SHORT:
                case ComponentType.UNSIGNED_SHORT:
                    return 2;

                case ComponentType.UNSIGNED_INT:
                case ComponentType.FLOAT:
                    return 4;

                // Any value outside the six members, such as a cast integer, throws instead of
                // returning a size.
                default:
                    throw new InvalidOperationException("Wrong component type value");
            }
        }
    }
}
