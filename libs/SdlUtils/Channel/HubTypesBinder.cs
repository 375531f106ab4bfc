using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;

namespace SdlUtils
{
    /// <summary>
    /// The binder of the BinaryFormatters that read what the channel hub (SdlCache.PMS2WEB) sends: an allow-list of the hub's contract
    /// types (SPMS2CRS), the travel agents (SdlAgent) and the system types they are made of; any other type is refused with a SerializationException.
    /// </summary>
    public sealed class HubTypesBinder : SerializationBinder
    {
        public static readonly HubTypesBinder Instance = new HubTypesBinder();

        static readonly HashSet<Type> mAllowed = new HashSet<Type>()
        {
            typeof(bool), typeof(byte), typeof(sbyte), typeof(char), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong),
            typeof(float), typeof(double), typeof(decimal), typeof(string), typeof(DateTime), typeof(TimeSpan), typeof(Guid),
            typeof(List<>), typeof(Nullable<>), typeof(ArrayList), typeof(Color), typeof(Bitmap), typeof(SdlAgent)
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type lType = Type.GetType(typeName + ", " + assemblyName);
            if (lType == null || !allowed(lType))
            {
                throw new SerializationException("A type the channel hub may not send: " + typeName + ", " + assemblyName);
            }
            return lType;
        }

        static bool allowed(Type pType)
        {
            if (pType.IsArray)
            {
                return allowed(pType.GetElementType());
            }
            if (pType.IsGenericType && !pType.IsGenericTypeDefinition)
            {
                return allowed(pType.GetGenericTypeDefinition()) && pType.GetGenericArguments().All(allowed);
            }
            return pType.IsEnum || pType.Assembly == typeof(SPMS2CRS.SdlChannel).Assembly || mAllowed.Contains(pType);
        }
    }
}
