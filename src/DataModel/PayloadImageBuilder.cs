using System;

namespace Agilent.Cdf.Api.DataModel
{
    /// <summary>
    /// Builder for payload images. byte values start out at zero.
    /// </summary>
    public sealed class PayloadImageBuilder : Builder<byte>
    {
        /// <summary>
        /// Contructor of PayloadImageBuilder
        /// </summary>
        /// <param name="initCapacity"></param>
        public PayloadImageBuilder(int initCapacity)
            : base(initCapacity, Byte.MinValue)
        {
        }

        /// <summary>
        /// Constructor., deep copy constructor.
        /// </summary>
        public PayloadImageBuilder(byte[] list)
            : base(list)
        {
        }

        /// <summary>
        /// Factory method creator and initializer
        /// </summary>
        /// <param name="payload"></param>
        /// <returns></returns>
        public static PayloadImageBuilder Create(PayloadImage payload)
        {
            // The base copy constructor copies the bytes into a new array, so the builder never
            // shares storage with the array GetData returned.
            if (payload == null)
            {
                throw new ArgumentNullException("payload");
            }
            byte[] byteData = payload.GetData();
            return new PayloadImageBuilder(byteData);
        }

        /// <summary>
        /// Read payload contents directly from a file
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", Justification = "Ignore all Globalization for now. Per Suppression list.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", Justification = "Ignore all Globalization for now. Per Suppression list.")]
        public void ReadFromFile(string filename, int fileOffset, int length)
        {
            // This fills the existing buffer from index 0, so length must not exceed Capacity or
            // the stream read throws.
            ReadFromFile(m_data, filename, fileOffset, length);
        }

        /// <summary>
        /// Convert to PayloadImage
        /// </summary>
        /// <returns>A new PayloadImage</returns>
        public PayloadImage ToPayloadImage()
        {
            // m_data is handed over as is, including any bytes past Length.
            return new PayloadImage(m_data);
        }

        /// <summary>
        /// Create a complete copy of this middle layer payload
        /// </summary>
        /// <returns></returns>
        public PayloadImageBuilder Copy()
        {
            // The copy has its own array, and its Length equals Capacity whatever this builder's
            // Length was.
            return new PayloadImageBuilder(m_data);
        }
    }
}
