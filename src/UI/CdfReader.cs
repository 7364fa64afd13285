/*
 * Extends BinaryReader with a per-reader store of Hashtables keyed by Type, which is exposed
 * through PooledTransactions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Agilent.Cdf.Api.UI
{
	/// <summary>
	/// A binary reader handling a CDF style cache format
	/// </summary>
	internal class CdfReader : BinaryReader
	{
		/// <summary>
		/// Starts empty, and the getter returns this same instance, so what callers add persists
		/// for the reader's lifetime.
		/// </summary>
		Dictionary<Type, Hashtable> parserState = new Dictionary<Type, Hashtable>();

		public CdfReader(Stream stream)
			: base(stream)
		{
		}


		public CdfReader(Stream stream, Encoding encoding)
			: base(stream, encoding)
		{
		}


		internal Dictionary<Type, Hashtable> PooledTransactions
		{
			get
			{
				return parserState;
			}
		}
	}
}
