using System;

namespace Agilent.Cdf.Api.DataModel
{
    /// <summary>
    /// An immutable image of payload bytes, built by a <see cref="PayloadImageBuilder"/>.
    /// </summary>
    public sealed class PayloadImage
    {
        private readonly byte[] m_data;

        /// <summary>
        /// Creates the image from a copy of the bytes.
        /// </summary>
        public PayloadImage(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            m_data = (byte[])data.Clone();
        }

        /// <summary>
        /// Returns a copy of the bytes.
        /// </summary>
        public byte[] GetData()
        {
            return (byte[])m_data.Clone();
        }
    }
}
