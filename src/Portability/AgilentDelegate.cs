using System;
using System.Reflection;

namespace Agilent.Cdf.Api.Portability
{
    /// <summary>
    /// Class of utilities to replace .Net 3.0's Delegate methods 
    /// </summary>
    /// <remarks>
    /// Couldn't use OpenNETCF.Delegates because it appears that their Delegates
    /// require the use of ISynchronization.  This just uses Delegate invoke to
    /// return the data.
    /// 
    /// </remarks>
    internal static class AgilentDelegate
    {
        /// <summary>
        /// Returns the delegate type's own Invoke method, not the target method, so its signature
        /// matches the delegate type's signature.
        /// </summary>
        public static MethodInfo Method(Delegate @delegate)
        {
            if (@delegate == null)
                throw new ArgumentNullException("delegate");

            return @delegate.GetType().GetMethod("Invoke");
        }

        public static Object Invoke(Delegate @delegate, Object[] methodParameters)
        {
            if (@delegate == null)
                throw new ArgumentNullException("delegate");

            // Calls Invoke on the delegate itself, so its bound target and method are used.
            // Parameters must match the delegate's signature.
            return Method(@delegate).Invoke(@delegate, methodParameters);
        }

    }
}
