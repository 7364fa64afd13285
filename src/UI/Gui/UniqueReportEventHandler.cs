/*
 * Keeps an obsolete delegate with the DataIOInReportEventArgs signature; the suppression silences
 * the generic-handler rule, and Obsolete with false yields compile warnings, not errors.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Agilent.Cdf.Api.UI.Gui {
    [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances", Justification = "Possibly used by customers, marked Obsolete on 25 Oct 2006, keep for another revision")]
    [Obsolete("This delegate has been deprecated.  Please use the Generic EventHandler 'EventHandler<DataIOInReportEventArgs>' instead.  Obsoleted in Beta on 25 Oct 2006.", false)]
    public delegate void UniqueReportEventHandler(object sender, DataIOInReportEventArgs e);
}
