namespace Agilent.Cdf.Api.Physics
{
    /// <summary>
    /// The parameter settings of a data request. A request compares them with Equals to find
    /// whether they changed, so each read of DataRequest.Settings returns a new snapshot.
    /// </summary>
    public interface ISettings
    {
    }
}
