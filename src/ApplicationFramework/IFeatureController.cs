namespace Agilent.Cdf.Api.ApplicationFramework
{
    /// <summary>
    /// The controller of an instrument feature, that a feature's UI support holds.
    /// </summary>
    public interface IFeatureController
    {
    }
}
