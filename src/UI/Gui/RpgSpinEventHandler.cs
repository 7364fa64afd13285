/*
 * Obsolete delegate for handlers taking DataIOInReportEventArgs; because Obsolete is given false,
 * code that uses it still builds, only warning and naming the generic EventHandler as replacement.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Agilent.Cdf.Api.UI.Gui {
    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances", Justification = "Possibly used by customers, marked Obsolete on 25 Oct 2006, keep for another revision")]
    [Obsolete("This delegate has been deprecated.  Please use the Generic EventHandler 'EventHandler<DataIOInReportEventArgs>' instead.  Obsoleted in Beta on 25 Oct 2006.", false)]
    public delegate void RpgSpinEventHandler(object sender, DataIOInReportEventArgs e);
}
