using System;
using System.Reflection;
using System.Security;

namespace Agilent.Cdf.Api.Security
{
    /// <summary>
    /// Checks that an assembly taking part in secure storage carries the same strong-name
    /// identity (public key token) as this assembly, so a foreign or re-signed assembly is refused.
    /// </summary>
    internal static class ValidateSignature
    {
        /// <summary>
        /// The part the checked assembly plays: this assembly, the caller of secure storage, or
        /// the assembly of the secure stream.
        /// </summary>
        internal enum ValidationType
        {
            self,
            caller,
            callee
        }

        /// <summary>
        /// Throws a <see cref="SecurityException"/> unless the assembly's public key token is
        /// this assembly's own.
        /// </summary>
        internal static void ValidateAssembly(Assembly assembly, ValidationType validationType)
        {
            if (assembly == null)
            {
                throw new SecurityException("No " + validationType + " assembly to validate for SecureStorage.");
            }

            byte[] expected = PublicKeyToken(typeof(ValidateSignature).Assembly);
            byte[] actual = PublicKeyToken(assembly);
            bool same = expected.Length == actual.Length;
            for (int i = 0; same && i < expected.Length; i++)
            {
                same = expected[i] == actual[i];
            }

            if (!same)
            {
                throw new SecurityException("Unable to validate the signature of the " + validationType + " assembly " + assembly.GetName().Name + " for SecureStorage.");
            }
        }

        private static byte[] PublicKeyToken(Assembly assembly)
        {
            byte[] token = assembly.GetName().GetPublicKeyToken();
            return token ?? new byte[0];
        }
    }
}
