namespace Agilent.Cdf.Api.Security
{
    /// <summary>
    /// Header written before each serialized object: where its type is found.
    /// </summary>
    public class H
    {
        /// <summary>Short name of the assembly of the type.</summary>
        public string a;

        /// <summary>Full name of the type.</summary>
        public string t;
    }
}
