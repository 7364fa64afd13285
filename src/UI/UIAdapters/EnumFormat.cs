/*
 * Internal choice between formats named Scpi and Gui; Scpi is the default.
 */
using System.Diagnostics.CodeAnalysis;

namespace Agilent.Cdf.Api.UI.UIAdapters {
	internal enum EnumFormat { Scpi, Gui };
}
