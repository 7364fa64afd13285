namespace Agilent.Cdf.Api.UI.Gui {
    /// <summary>
    /// The USB hub that the front panel processor is attached to, read from a hubSpec element.
    /// A value type, so that each copy added to a list keeps its own values.
    /// </summary>
    public struct HubSpec {
        public int idVendor;
        public int idProduct;
        public int portNumberAttachedToFrontPanelProcessor;
    }
}
