/*
 * Declares an obsolete event delegate taking a sender and DataIOInReportEventArgs; the false flag
 * on Obsolete makes callers compile with a warning rather than an error.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Agilent.Cdf.Api.UI.Gui {
    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances", Justification = "Possibly used by customers, marked Obsolete on 25 Oct 2006, keep for another revision")]
    [Obsolete("This delegate has been deprecated.  Please use the Generic EventHandler 'EventHandler<DataIOInReportEventArgs>' instead.  Obsoleted in Beta on 25 Oct 2006.", false)]
    public delegate void RawKeyPressEventHandler(object sender, DataIOInReportEventArgs e);
}
